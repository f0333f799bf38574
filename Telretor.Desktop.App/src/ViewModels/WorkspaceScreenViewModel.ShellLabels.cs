/*
 * Exposes the read-only text, flags and brushes that the workspace shell binds to: header
 * branding, settings and about labels, update status, printing, dialogs, the tour, notifications,
 * sync and the catalog and contact editors. Most values are computed on each read from private
 * fields, the shell snapshot (_shell), Session, Configuration or _themePalette. Fallbacks run from
 * shell values to configuration or session values and then to a literal default. State changes go
 * through private setters. When SetProperty reports a change, a setter raises notifications for
 * the computed properties that depend on it and asks the affected commands to re-check CanExecute,
 * so the bindings and buttons follow the flag without any other call.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;
using System;
using System.Linq;
using Telretor.Desktop.App.Localization;
using Telretor.Desktop.App.Services;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    public string ThemeFontFamily => _themePalette.FontFamily;

    /// <summary>
    /// Calls ResolveCurrentDesktopVersion on every read and caches nothing; AboutVersionValue reads
    /// through this property, so both always show the same value.
    /// </summary>
    public string CurrentDesktopVersion => ResolveCurrentDesktopVersion();

    /// <summary>
    /// The fallback runs only when the shell name is exactly string.Empty, so a whitespace-only
    /// name is returned as it is. The workspace and footer properties below use the same check,
    /// with their own DesktopBrandingResolver call.
    /// </summary>
    public string BrandName => _shell.Branding.AppName == string.Empty
        ? DesktopBrandingResolver.ResolveAppName(Configuration)
        : _shell.Branding.AppName;

    public string WorkspaceName => _shell.Branding.WorkspaceName == string.Empty
        ? DesktopBrandingResolver.ResolveWorkspaceName(Configuration)
        : _shell.Branding.WorkspaceName;

    /// <summary>
    /// The branch comes from the shell workspace first; an empty name falls back to the branch in
    /// the signed-in Session.
    /// </summary>
    public string BranchName => _shell.Workspace.BranchName == string.Empty
        ? Session.Branch.Name
        : _shell.Workspace.BranchName;

    public string FooterText => _shell.Branding.FooterText == string.Empty
        ? DesktopBrandingResolver.ResolveFooterText(Configuration)
        : _shell.Branding.FooterText;

    /// <summary>
    /// A session without a Device, or with a null DeviceName, shows the local machine name instead.
    /// </summary>
    public string DeviceName => Session.Device?.DeviceName ?? Environment.MachineName;

    /// <summary>
    /// Tries three sources in order: the device's Uuid, then the signed-in user's Uuid, then the
    /// literal "pending". For example, with Device null and User.Uuid null the result is "pending".
    /// </summary>
    public string DeviceUuid => Session.Device?.Uuid ?? Session.User.Uuid ?? "pending";

    /// <summary>
    /// The role name from the shell wins; an empty one falls back to the raw Role string on the
    /// session user.
    /// </summary>
    public string RoleBadge => _shell.User.RoleName == string.Empty
        ? Session.User.Role
        : _shell.User.RoleName;

    public string UserDisplayName => Session.User.Name;

    public string UserEmail => Session.User.Email;

    /// <summary>
    /// Reads the local clock on each get and formats it with the current culture, so the label only
    /// changes on screen when a change notification for it is raised.
    /// </summary>
    public string CurrentDateLabel => DateTime.Now.ToString("ddd, MMM d, yyyy");

    /// <summary>
    /// Unlike the branding properties, this uses IsNullOrWhiteSpace, so null, empty and blank
    /// preset names all move on to the next source. The order is shell theme, then configuration
    /// theme, then the fixed name.
    /// </summary>
    public string ThemePresetLabel
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_shell.Theme.PresetName))
            {
                return _shell.Theme.PresetName;
            }

            if (!string.IsNullOrWhiteSpace(Configuration.Theme.PresetName))
            {
                return Configuration.Theme.PresetName;
            }

            return "Telretor Theme";
        }
    }

    /// <summary>
    /// Joins the resolved workspace and branch names with " / "; for example "North" and "Main"
    /// become "North / Main". AboutWorkspaceValue builds the same string.
    /// </summary>
    public string CurrentWorkspaceSummary => WorkspaceName + " / " + BranchName;

    /// <summary>
    /// Only a count above one names the number of memberships; for example 3 gives "3 workspace
    /// memberships linked...". Both zero and one produce the single-workspace sentence. Neither
    /// text goes through T.
    /// </summary>
    public string WorkspaceSwitcherSummary => Memberships.Count > 1
        ? $"{Memberships.Count} workspace memberships linked. Use sign in again to switch active context."
        : "Single workspace linked to this Telretor identity.";

    /// <summary>
    /// Matches HostMode against exact, case-sensitive strings. Any other value, including a
    /// differently cased known mode, takes the hosted-workspace default arm. Each arm passes a
    /// login key and an English default to T.
    /// </summary>
    public string HostModeSummary => _shell.Instance.HostMode switch
    {
        "shared_host" => T("login.hosted_server", "Shared Telretor host workspace"),
        "private_host" => T("login.private_host", "Enterprise private host"),
        "direct_host" => T("login.direct_host", "Direct tenant host"),
        "local" => T("login.local_host", "Local hosted environment"),
        _ => T("login.hosted_workspace", "Hosted Telretor workspace"),
    };

    /// <summary>
    /// Each label in this group is a direct T call with a settings or language key and English
    /// fallback text. They hold no state, so they return new text only when they are read again.
    /// </summary>
    public string LanguageSettingsTitle => T("language.settings.title", "Language");

    public string CurrentLanguageLabel => T("language.settings.current", "Desktop language");

    public string LanguageSettingsHelp => T("language.settings.help", "Choose the language used by this workstation.");

    public string DeviceIdentityLabel => T("settings.device_identity", "Device identity");

    public string WorkspaceContextLabel => T("settings.workspace_context", "Workspace context");

    public string PrinterDefaultsLabel => T("settings.printer_defaults", "Printer defaults");

    /// <summary>
    /// The long defaults are split over lines only for width; the key and default text pair work
    /// the same as the one-line labels.
    /// </summary>
    public string PrinterDefaultsHelp => T(
        "settings.printer_defaults_help",
        "Choose the Windows printer this workstation should use for thermal receipts and native A4 invoices.");

    public string WindowsPrinterLabel => T("settings.windows_printer", "Windows printer");

    public string ReceiptWidthLabel => T("settings.receipt_width", "Receipt width");

    public string AutoPrintLabel => T("settings.auto_print", "Automatically print thermal receipts after completed online sales");

    public string RefreshPrintersLabel => T("settings.refresh_printers", "Refresh printers");

    public string NoPrinterDetectedLabel => T("settings.no_printer", "No Windows printer detected");

    public string NoPrinterDetectedHelp => T("settings.no_printer_help", "Pair a USB or Bluetooth printer in Windows first, then press Refresh printers.");

    public string SelectedPrinterLabel => T("settings.selected_printer", "Selected printer");

    public string BluetoothNativePrintLabel => T("settings.bluetooth_native_print", "Bluetooth and native print");

    public string PrintingHelpText => T(
        "settings.printing_help",
        "Thermal receipts use the selected receipt width, while PDF invoice printing stays fully native on Windows and uses the same selected printer.");

    public string OperationalReadinessLabel => T("settings.operational_readiness", "Operational readiness");

    public string SwitchWorkspaceLabel => T("common.switch_workspace", "Switch workspace");

    public string TourLabel => T("common.tour", "Tour");

    public string SignOutLabel => T("common.sign_out", "Sign out");

    public string AboutDesktopTitle => T("about.desktop_title", "About Telretor Desktop");

    public string AboutDesktopHelp => T(
        "about.desktop_help",
        "This workstation follows the active workspace theme, permissions, offline policy, and printer profile.");

    public string AboutVersionLabel => T("about.version", "Version");

    public string AboutVersionValue => CurrentDesktopVersion;

    public string AboutWorkspaceValue => WorkspaceName + " / " + BranchName;

    public string AboutServerValue => Session.BaseUrl;

    public string AboutDeviceValue => DeviceName + " / " + DeviceUuid;

    public string CheckForUpdatesTitle => T("about.check_updates", "Check for update");

    public string CheckForUpdatesHelp => T(
        "about.check_updates_help",
        "Ask the hosted Telretor server whether a newer desktop installer is available for this workspace.");

    /// <summary>
    /// The setter is private, so status text can only be set from inside the view model.
    /// </summary>
    public string UpdateStatusText
    {
        get => _updateStatusText;
        private set => SetProperty(ref _updateStatusText, value);
    }

    /// <summary>
    /// Before any version is stored, including a blank one, shows the not-checked text. Otherwise
    /// the template returned by T for "about.latest_version" has its {0} filled with the stored
    /// version string, using the current culture.
    /// </summary>
    public string LatestUpdateVersionText => string.IsNullOrWhiteSpace(_latestUpdateVersion)
        ? T("about.latest_not_checked", "Latest version not checked yet")
        : string.Format(System.Globalization.CultureInfo.CurrentCulture, T("about.latest_version", "Latest version: {0}"), _latestUpdateVersion);

    /// <summary>
    /// These four read their backing fields directly and raise no notifications of their own, so
    /// views see new update URLs or notes only when change notifications for these names are
    /// raised.
    /// </summary>
    public string UpdateDownloadUrl => _updateDownloadUrl;

    public string UpdateReleaseNotes => _updateReleaseNotes;

    /// <summary>
    /// A whitespace-only URL counts as no URL, so the download affordance bound to this stays
    /// hidden.
    /// </summary>
    public bool HasUpdateDownloadUrl => !string.IsNullOrWhiteSpace(UpdateDownloadUrl);

    public bool HasUpdateReleaseNotes => !string.IsNullOrWhiteSpace(UpdateReleaseNotes);

    /// <summary>
    /// UpdateBadgeText is derived from this flag, so a real change also raises it.
    /// </summary>
    public bool UpdateAvailable
    {
        get => _updateAvailable;
        private set
        {
            if (SetProperty(ref _updateAvailable, value))
            {
                RaisePropertyChanged(nameof(UpdateBadgeText));
            }
        }
    }

    /// <summary>
    /// Raises the badge text as well, because the badge chooses between REQUIRED and AVAILABLE from
    /// this flag.
    /// </summary>
    public bool UpdateRequired
    {
        get => _updateRequired;
        private set
        {
            if (SetProperty(ref _updateRequired, value))
            {
                RaisePropertyChanged(nameof(UpdateBadgeText));
            }
        }
    }

    /// <summary>
    /// One flag drives the button caption, the icon visibility, the badge and the check command's
    /// CanExecute, so all four are refreshed together when a check starts or ends.
    /// </summary>
    public bool IsCheckingForUpdates
    {
        get => _isCheckingForUpdates;
        private set
        {
            if (SetProperty(ref _isCheckingForUpdates, value))
            {
                RaisePropertyChanged(nameof(CheckForUpdatesButtonText));
                RaisePropertyChanged(nameof(ShowCheckForUpdatesIcon));
                RaisePropertyChanged(nameof(UpdateBadgeText));
                _checkForUpdatesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// The caption switches to the checking text for as long as a check runs, and
    /// ShowCheckForUpdatesIcon hides the icon at the same time.
    /// </summary>
    public string CheckForUpdatesButtonText => IsCheckingForUpdates
        ? T("about.checking_updates", "Checking...")
        : T("about.check_updates_button", "Check for update");

    public bool ShowCheckForUpdatesIcon => !IsCheckingForUpdates;

    /// <summary>
    /// The checks run in this order: checking, then not available, then required, then available.
    /// UpdateRequired only counts when UpdateAvailable is true; with Available false and Required
    /// true the badge still reads UP TO DATE.
    /// </summary>
    public string UpdateBadgeText => IsCheckingForUpdates
        ? T("about.update_checking_badge", "CHECKING")
        : !UpdateAvailable
            ? T("about.update_current_badge", "UP TO DATE")
            : UpdateRequired
                ? T("about.update_required_badge", "REQUIRED")
                : T("about.update_available_badge", "AVAILABLE");

    /// <summary>
    /// Changing the language runs the change handler, rebuilds the option list and reapplies the
    /// language. The setter returns no notification of its own here.
    /// </summary>
    public CatalogOptionViewModel SelectedLanguageOption
    {
        get => _selectedLanguageOption;
        set
        {
            // A null value, such as a binding clearing its selection while the list is rebuilt, is
            // ignored so the active language stays as it is.
            if (value is null)
            {
                return;
            }

            // The early exit needs both the stored option and _languageCode to equal the
            // normalized code. If only one of them matches, the change still goes through and
            // resynchronises both.
            var normalized = TelretorLocalization.NormalizeLanguage(value.Value);
            if (_selectedLanguageOption?.Value == normalized && _languageCode == normalized)
            {
                return;
            }

            // _languageCode is stored before the handler and the refresh run, so anything they
            // read already sees the new code.
            _languageCode = normalized;
            // Picks the matching entry from LanguageOptions, ignoring case, so the stored
            // selection is an item of the list. If no entry matches, the instance that was passed
            // in is kept.
            _selectedLanguageOption = LanguageOptions.FirstOrDefault(option =>
                string.Equals(option.Value, normalized, StringComparison.OrdinalIgnoreCase)) ?? value;

            _languageChangedHandler(normalized);
            RefreshLanguageOptions();
            ApplyCurrentLanguage();
        }
    }

    /// <summary>
    /// Computed from the printer list on each read; the empty state is its exact opposite.
    /// </summary>
    public bool HasInstalledPrinters => InstalledPrinters.Count > 0;

    public bool ShowInstalledPrintersEmptyState => !HasInstalledPrinters;

    /// <summary>
    /// Uses the selected printer's DisplayName, or the not-selected text from T when no printer is
    /// chosen.
    /// </summary>
    public string SelectedPrinterSummary => SelectedInstalledPrinter?.DisplayName
        ?? T("settings.no_printer_selected", "No Windows printer selected yet.");

    /// <summary>
    /// There are three cases: no printer gives the pairing help, the Windows default printer gives
    /// a fixed sentence that does not go through T, and any other printer gives its own Summary.
    /// </summary>
    public string SelectedPrinterDetailSummary =>
        SelectedInstalledPrinter is null
            ? T("settings.pair_printer_help", "Pair a USB or Bluetooth printer into Windows, then refresh this list.")
            : SelectedInstalledPrinter.IsDefault
                ? "Using the current Windows default printer for this workstation."
                : SelectedInstalledPrinter.Summary;

    /// <summary>
    /// The label is built from ReceiptWidthLabel; with no width option selected, the width part
    /// reads "80mm thermal". For example, with the fallback label this gives "Receipt width: 80mm
    /// thermal".
    /// </summary>
    public string ReceiptWidthSummary => ReceiptWidthLabel + ": " + (SelectedReceiptWidthOption?.Label ?? "80mm thermal");

    /// <summary>
    /// Both texts come from T and switch on AutoPrintEnabled.
    /// </summary>
    public string AutoPrintSummary => AutoPrintEnabled
        ? T("settings.auto_print_on", "Auto-print is on for completed online sales.")
        : T("settings.auto_print_off", "Auto-print is off. Receipts stay manual until you print them.");

    public string PrinterPairingSummary => T(
        "settings.bluetooth_summary",
        "Bluetooth printers are supported after pairing them in Windows. Once Windows shows the printer here, Telretor Desktop can use it like any other installed printer.");

    /// <summary>
    /// Shows the record's Reference and its Status passed through HumanizeLabel with "Pending" as
    /// the default, joined by " / ".
    /// </summary>
    public string SelectedReceiptArchiveSummary => SelectedReceiptArchiveRecord is null
        ? "Choose a receipt record from the table to print it again."
        : "Selected receipt: " + SelectedReceiptArchiveRecord.Reference + " / " + HumanizeLabel(SelectedReceiptArchiveRecord.Status, "Pending");

    /// <summary>
    /// Opening or closing this dialog changes which print preview commands can run, so a real
    /// change re-checks them all through RaisePrintPreviewCommandStates.
    /// </summary>
    public bool ShowSalePrintChoiceDialog
    {
        get => _showSalePrintChoiceDialog;
        private set
        {
            if (SetProperty(ref _showSalePrintChoiceDialog, value))
            {
                RaisePrintPreviewCommandStates();
            }
        }
    }

    /// <summary>
    /// A blank pending invoice number gives the generic prompt; otherwise the sentence names that
    /// sale.
    /// </summary>
    public string SalePrintChoiceSummary => string.IsNullOrWhiteSpace(_pendingPrintChoiceInvoiceNumber)
        ? "Choose the print format you want to preview for this completed sale."
        : "Sale " + _pendingPrintChoiceInvoiceNumber + " completed successfully. Choose the preview you want to open.";

    /// <summary>
    /// Follows the same rule as the choice dialog: a real change re-checks the preview commands.
    /// </summary>
    public bool ShowPrintPreviewDialog
    {
        get => _showPrintPreviewDialog;
        private set
        {
            if (SetProperty(ref _showPrintPreviewDialog, value))
            {
                RaisePrintPreviewCommandStates();
            }
        }
    }

    /// <summary>
    /// One flag covers the sale, purchase order and report print buttons, so while any preview is
    /// being prepared all three show "Preparing...", hide their icons and have their commands
    /// re-checked. This blocks a second preview from starting from another screen.
    /// </summary>
    public bool IsPreparingPrintPreview
    {
        get => _isPreparingPrintPreview;
        private set
        {
            if (SetProperty(ref _isPreparingPrintPreview, value))
            {
                RaisePropertyChanged(nameof(PrintPreviewStatusText));
                RaisePropertyChanged(nameof(PrintActiveSaleButtonText));
                RaisePropertyChanged(nameof(ShowPrintActiveSaleIcon));
                RaisePropertyChanged(nameof(PrintPurchaseOrderButtonText));
                RaisePropertyChanged(nameof(ShowPrintPurchaseOrderIcon));
                RaisePropertyChanged(nameof(PrintReportButtonText));
                RaisePropertyChanged(nameof(ShowPrintReportIcon));
                _printActiveSaleCommand.RaiseCanExecuteChanged();
                _printPurchaseOrderCommand.RaiseCanExecuteChanged();
                RaiseReportCommandStates();
                RaisePrintPreviewCommandStates();
            }
        }
    }

    /// <summary>
    /// While the previewed document prints, the primary button caption and icon change and the
    /// preview commands are re-checked, so the print can't be started twice.
    /// </summary>
    public bool IsPrintingPreviewDocument
    {
        get => _isPrintingPreviewDocument;
        private set
        {
            if (SetProperty(ref _isPrintingPreviewDocument, value))
            {
                RaisePropertyChanged(nameof(PrintPreviewPrimaryButtonText));
                RaisePropertyChanged(nameof(ShowPrintPreviewPrimaryIcon));
                RaisePrintPreviewCommandStates();
            }
        }
    }

    public string PrintPreviewTitle
    {
        get => _printPreviewTitle;
        private set => SetProperty(ref _printPreviewTitle, value);
    }

    public string PrintPreviewSubtitle
    {
        get => _printPreviewSubtitle;
        private set => SetProperty(ref _printPreviewSubtitle, value);
    }

    /// <summary>
    /// Counted from the page collection on each read, so it reflects the pages present at the
    /// moment it is read.
    /// </summary>
    public bool HasPrintPreviewPages => PrintPreviewPages.Count > 0;

    /// <summary>
    /// Like the button captions below, these texts are fixed English strings and do not go through
    /// T.
    /// </summary>
    public string PrintPreviewStatusText => IsPreparingPrintPreview
        ? "Preparing preview..."
        : "Preview the document below, then print when you are ready.";

    public string PrintPreviewPrimaryButtonText => IsPrintingPreviewDocument
        ? "Printing..."
        : "Print now";

    public string PrintActiveSaleButtonText => IsPreparingPrintPreview
        ? "Preparing..."
        : "Print Receipt";

    public bool ShowPrintActiveSaleIcon => !IsPreparingPrintPreview;

    public string PrintPurchaseOrderButtonText => IsPreparingPrintPreview
        ? "Preparing..."
        : "Print PO";

    public bool ShowPrintPurchaseOrderIcon => !IsPreparingPrintPreview;

    public string PrintReportButtonText => IsPreparingPrintPreview
        ? "Preparing..."
        : "Print Report";

    public bool ShowPrintReportIcon => !IsPreparingPrintPreview;

    public bool ShowPrintPreviewPrimaryIcon => !IsPrintingPreviewDocument;

    /// <summary>
    /// This setter is public, so the view can close the prompt directly. Both the confirm and the
    /// cancel commands are re-checked when it changes.
    /// </summary>
    public bool ShowSignOutConfirmation
    {
        get => _showSignOutConfirmation;
        set
        {
            if (SetProperty(ref _showSignOutConfirmation, value))
            {
                _confirmSignOutCommand.RaiseCanExecuteChanged();
                _cancelSignOutCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Opening or closing the tour refreshes every tour-bound property through RaiseTourProperties.
    /// </summary>
    public bool ShowWorkspaceTour
    {
        get => _showWorkspaceTour;
        private set
        {
            if (SetProperty(ref _showWorkspaceTour, value))
            {
                RaiseTourProperties();
            }
        }
    }

    /// <summary>
    /// The index is clamped into range before indexing, so an index past either end never throws.
    /// For example, with 3 steps and index 5 the third step is returned, and an empty list returns
    /// TourStepViewModel.Empty.
    /// </summary>
    public TourStepViewModel CurrentTourStep =>
        _tourSteps.Count == 0
            ? TourStepViewModel.Empty
            : _tourSteps[Math.Clamp(_tourStepIndex, 0, _tourSteps.Count - 1)];

    /// <summary>
    /// Unlike CurrentTourStep, the text and the percentage use _tourStepIndex unclamped, so they
    /// rely on the index staying inside the list. With no steps the text is just "Tour".
    /// </summary>
    public string TourProgressText => _tourSteps.Count == 0
        ? "Tour"
        : $"Step {_tourStepIndex + 1} of {_tourSteps.Count}";

    /// <summary>
    /// The value is one-based and rounded to one decimal. For example, index 1 of 3 steps gives (2
    /// / 3) × 100 = 66.67, which rounds to 66.7. An empty tour gives 0.
    /// </summary>
    public double TourProgressPercent => _tourSteps.Count == 0
        ? 0
        : Math.Round((_tourStepIndex + 1) / (double)_tourSteps.Count * 100, 1);

    public bool CanGoPreviousTourStep => _tourStepIndex > 0;

    /// <summary>
    /// Reads "Finish" on the last step or beyond it. An empty tour shows "Next", because the count
    /// check fails first.
    /// </summary>
    public string TourPrimaryButtonText => _tourSteps.Count > 0 && _tourStepIndex >= (_tourSteps.Count - 1)
        ? "Finish"
        : "Next";

    /// <summary>
    /// Visibility depends only on the message; a title with a blank message shows nothing.
    /// </summary>
    public bool HasNotification => !string.IsNullOrWhiteSpace(_notificationMessage);

    /// <summary>
    /// A blank title is replaced by a default chosen by the error flag, so success and failure
    /// toasts always carry a heading.
    /// </summary>
    public string NotificationTitle => string.IsNullOrWhiteSpace(_notificationTitle)
        ? (_isErrorNotification ? "Something went wrong" : "Done")
        : _notificationTitle;

    public string NotificationMessage => _notificationMessage;

    public bool IsErrorNotification => _isErrorNotification;

    /// <summary>
    /// The icon name and all three brushes below switch on the same _isErrorNotification field, so
    /// they stay consistent with each other.
    /// </summary>
    public string NotificationIconName => _isErrorNotification ? "circle-alert" : "check";

    public IBrush NotificationAccentBrush => _isErrorNotification ? _themePalette.DangerBrush : _themePalette.SuccessBrush;

    public IBrush NotificationAccentBackground => _isErrorNotification ? _themePalette.SoftDangerBrush : _themePalette.SoftSuccessBrush;

    public IBrush NotificationBorderBrush => _isErrorNotification ? _themePalette.DangerBrush : _themePalette.SuccessBrush;

    /// <summary>
    /// Each payment tile asks the three PaymentMethod helpers with its method key. The cash, card,
    /// transfer and credit groups differ only in that key string.
    /// </summary>
    public IBrush CashPaymentBackgroundBrush => PaymentMethodBackground("cash");

    public IBrush CashPaymentBorderBrush => PaymentMethodBorder("cash");

    public IBrush CashPaymentForegroundBrush => PaymentMethodForeground("cash");

    public IBrush CardPaymentBackgroundBrush => PaymentMethodBackground("card");

    public IBrush CardPaymentBorderBrush => PaymentMethodBorder("card");

    public IBrush CardPaymentForegroundBrush => PaymentMethodForeground("card");

    public IBrush TransferPaymentBackgroundBrush => PaymentMethodBackground("transfer");

    public IBrush TransferPaymentBorderBrush => PaymentMethodBorder("transfer");

    public IBrush TransferPaymentForegroundBrush => PaymentMethodForeground("transfer");

    public IBrush CreditPaymentBackgroundBrush => PaymentMethodBackground("credit");

    public IBrush CreditPaymentBorderBrush => PaymentMethodBorder("credit");

    public IBrush CreditPaymentForegroundBrush => PaymentMethodForeground("credit");

    /// <summary>
    /// Showing or hiding the sync dialog changes whether it can be closed or run, so both commands
    /// are re-checked.
    /// </summary>
    public bool ShowSyncDialog
    {
        get => _showSyncDialog;
        private set
        {
            if (SetProperty(ref _showSyncDialog, value))
            {
                _closeSyncDialogCommand.RaiseCanExecuteChanged();
                _runSyncCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// A running sync re-checks the catalog command states through RaiseCatalogCommandStates, so
    /// those buttons can react to the sync.
    /// </summary>
    public bool IsSyncRunning
    {
        get => _isSyncRunning;
        private set
        {
            if (SetProperty(ref _isSyncRunning, value))
            {
                RaiseCatalogCommandStates();
            }
        }
    }

    /// <summary>
    /// Progress percent and text are plain notifying properties, with no dependent values to
    /// refresh.
    /// </summary>
    public double SyncProgressPercent
    {
        get => _syncProgressPercent;
        private set => SetProperty(ref _syncProgressPercent, value);
    }

    public string SyncProgressText
    {
        get => _syncProgressText;
        private set => SetProperty(ref _syncProgressText, value);
    }

    /// <summary>
    /// HasSyncResult is derived from this text, so a real change raises it too.
    /// </summary>
    public string SyncLastResultText
    {
        get => _syncLastResultText;
        private set
        {
            if (SetProperty(ref _syncLastResultText, value))
            {
                RaisePropertyChanged(nameof(HasSyncResult));
            }
        }
    }

    public string SyncConnectionText
    {
        get => _syncConnectionText;
        private set => SetProperty(ref _syncConnectionText, value);
    }

    /// <summary>
    /// Both connection brushes read this flag, so a change raises the pair. Available shows success
    /// colours; unavailable shows danger colours.
    /// </summary>
    public bool IsHostedConnectionAvailable
    {
        get => _isHostedConnectionAvailable;
        private set
        {
            if (SetProperty(ref _isHostedConnectionAvailable, value))
            {
                RaisePropertyChanged(nameof(SyncConnectionBrush));
                RaisePropertyChanged(nameof(SyncConnectionBackgroundBrush));
            }
        }
    }

    public IBrush SyncConnectionBrush => IsHostedConnectionAvailable ? _themePalette.SuccessBrush : _themePalette.DangerBrush;

    public IBrush SyncConnectionBackgroundBrush => IsHostedConnectionAvailable ? _themePalette.SoftSuccessBrush : _themePalette.SoftDangerBrush;

    public bool HasSyncResult => !string.IsNullOrWhiteSpace(SyncLastResultText);

    /// <summary>
    /// The composer visibility flags only notify themselves, because no computed property or
    /// command in this section depends on them.
    /// </summary>
    public bool ShowProductComposer
    {
        get => _showProductComposer;
        private set => SetProperty(ref _showProductComposer, value);
    }

    public bool ShowCustomerComposer
    {
        get => _showCustomerComposer;
        private set => SetProperty(ref _showCustomerComposer, value);
    }

    /// <summary>
    /// This confirmation setter and the other delete confirmations below re-check their own confirm
    /// and cancel command pair when they open or close.
    /// </summary>
    public bool ShowDeleteCustomerConfirmation
    {
        get => _showDeleteCustomerConfirmation;
        private set
        {
            if (SetProperty(ref _showDeleteCustomerConfirmation, value))
            {
                _confirmDeleteCustomerCommand.RaiseCanExecuteChanged();
                _cancelDeleteCustomerCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// While a delete runs, the caption, the icon and both confirmation commands are refreshed, so
    /// the prompt's buttons can track the running delete.
    /// </summary>
    public bool IsDeletingCustomer
    {
        get => _isDeletingCustomer;
        private set
        {
            if (SetProperty(ref _isDeletingCustomer, value))
            {
                RaisePropertyChanged(nameof(DeleteCustomerButtonText));
                RaisePropertyChanged(nameof(ShowDeleteCustomerIcon));
                _confirmDeleteCustomerCommand.RaiseCanExecuteChanged();
                _cancelDeleteCustomerCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Opening a statement switches the customers area between the list and the statement view.
    /// Both, the empty state, the back command and the shell-level properties are refreshed.
    /// </summary>
    public bool IsCustomerStatementOpen
    {
        get => _isCustomerStatementOpen;
        private set
        {
            if (SetProperty(ref _isCustomerStatementOpen, value))
            {
                RaisePropertyChanged(nameof(IsCustomersListOpen));
                RaisePropertyChanged(nameof(ShowCustomerStatementModule));
                RaisePropertyChanged(nameof(ShowCustomerStatementEmptyState));
                _backToCustomersCommand.RaiseCanExecuteChanged();
                RaiseShellProperties();
            }
        }
    }

    /// <summary>
    /// Loading toggles between the loading state and the content or empty view, so both are raised
    /// on each change.
    /// </summary>
    public bool IsLoadingCustomerStatement
    {
        get => _isLoadingCustomerStatement;
        private set
        {
            if (SetProperty(ref _isLoadingCustomerStatement, value))
            {
                RaisePropertyChanged(nameof(ShowCustomerStatementContent));
                RaisePropertyChanged(nameof(ShowCustomerStatementEmptyState));
            }
        }
    }

    /// <summary>
    /// Content shows only after loading has finished and a statement is present.
    /// </summary>
    public bool ShowCustomerStatementContent => !IsLoadingCustomerStatement && ActiveCustomerStatement is not null;

    public bool ShowSupplierComposer
    {
        get => _showSupplierComposer;
        private set => SetProperty(ref _showSupplierComposer, value);
    }

    public bool ShowDeleteSupplierConfirmation
    {
        get => _showDeleteSupplierConfirmation;
        private set
        {
            if (SetProperty(ref _showDeleteSupplierConfirmation, value))
            {
                _confirmDeleteSupplierCommand.RaiseCanExecuteChanged();
                _cancelDeleteSupplierCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Supplier flags funnel every dependent refresh through RaiseSupplierProperties rather than
    /// listing names one by one. The statement flag also refreshes the shell properties.
    /// </summary>
    public bool IsDeletingSupplier
    {
        get => _isDeletingSupplier;
        private set
        {
            if (SetProperty(ref _isDeletingSupplier, value))
            {
                RaiseSupplierProperties();
            }
        }
    }

    public bool IsSupplierStatementOpen
    {
        get => _isSupplierStatementOpen;
        private set
        {
            if (SetProperty(ref _isSupplierStatementOpen, value))
            {
                RaiseSupplierProperties();
                RaiseShellProperties();
            }
        }
    }

    public bool IsLoadingSupplierStatement
    {
        get => _isLoadingSupplierStatement;
        private set
        {
            if (SetProperty(ref _isLoadingSupplierStatement, value))
            {
                RaiseSupplierProperties();
            }
        }
    }

    /// <summary>
    /// Follows the customer rule: content appears only when not loading and a statement exists.
    /// </summary>
    public bool ShowSupplierStatementContent => !IsLoadingSupplierStatement && ActiveSupplierStatement is not null;

    /// <summary>
    /// Needs the content to be visible and the statement not to report transactions as true. An
    /// empty statement is therefore shown inside the content, never while loading.
    /// </summary>
    public bool ShowSupplierStatementEmptyState => ShowSupplierStatementContent && ActiveSupplierStatement?.HasTransactions != true;

    public bool ShowCategoryComposer
    {
        get => _showCategoryComposer;
        private set => SetProperty(ref _showCategoryComposer, value);
    }

    public bool ShowUnitComposer
    {
        get => _showUnitComposer;
        private set => SetProperty(ref _showUnitComposer, value);
    }

    public bool ShowDeleteCategoryConfirmation
    {
        get => _showDeleteCategoryConfirmation;
        private set
        {
            if (SetProperty(ref _showDeleteCategoryConfirmation, value))
            {
                _confirmDeleteCategoryCommand.RaiseCanExecuteChanged();
                _cancelDeleteCategoryCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool ShowDeleteUnitConfirmation
    {
        get => _showDeleteUnitConfirmation;
        private set
        {
            if (SetProperty(ref _showDeleteUnitConfirmation, value))
            {
                _confirmDeleteUnitCommand.RaiseCanExecuteChanged();
                _cancelDeleteUnitCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool ShowProductDetails
    {
        get => _showProductDetails;
        private set => SetProperty(ref _showProductDetails, value);
    }

    public bool ShowDeleteProductConfirmation
    {
        get => _showDeleteProductConfirmation;
        private set
        {
            if (SetProperty(ref _showDeleteProductConfirmation, value))
            {
                _confirmDeleteProductCommand.RaiseCanExecuteChanged();
                _cancelDeleteProductCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool ShowInventoryAdjustment
    {
        get => _showInventoryAdjustment;
        private set => SetProperty(ref _showInventoryAdjustment, value);
    }

    /// <summary>
    /// While saving, the save caption and icon change and both save and close are re-checked, which
    /// can keep the adjustment dialog from closing mid-save.
    /// </summary>
    public bool IsSavingInventoryAdjustment
    {
        get => _isSavingInventoryAdjustment;
        private set
        {
            if (SetProperty(ref _isSavingInventoryAdjustment, value))
            {
                RaisePropertyChanged(nameof(SaveInventoryAdjustmentButtonText));
                RaisePropertyChanged(nameof(ShowSaveInventoryAdjustmentIcon));
                _saveInventoryAdjustmentCommand.RaiseCanExecuteChanged();
                _closeInventoryAdjustmentCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool ShowInventoryHistory
    {
        get => _showInventoryHistory;
        private set => SetProperty(ref _showInventoryHistory, value);
    }

    /// <summary>
    /// A change toggles content and empty state together and re-checks the close command.
    /// </summary>
    public bool IsInventoryHistoryLoading
    {
        get => _isInventoryHistoryLoading;
        private set
        {
            if (SetProperty(ref _isInventoryHistoryLoading, value))
            {
                RaisePropertyChanged(nameof(ShowInventoryHistoryContent));
                RaisePropertyChanged(nameof(ShowInventoryHistoryEmptyState));
                _closeInventoryHistoryCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// History content is hidden only while loading; choosing between an empty list and the content
    /// is left to ShowInventoryHistoryEmptyState.
    /// </summary>
    public bool ShowInventoryHistoryContent => !IsInventoryHistoryLoading;

    /// <summary>
    /// Only the content visibility depends on this flag, so it is the single extra notification
    /// raised.
    /// </summary>
    public bool IsProductDetailsLoading
    {
        get => _isProductDetailsLoading;
        private set
        {
            if (SetProperty(ref _isProductDetailsLoading, value))
            {
                RaisePropertyChanged(nameof(ShowProductDetailsContent));
            }
        }
    }

    public bool ShowProductDetailsContent => !IsProductDetailsLoading;
}
