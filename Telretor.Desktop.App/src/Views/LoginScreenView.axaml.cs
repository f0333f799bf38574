/*
 * Builds the whole sign-in screen in code and drives it through bindings. The constructor runs
 * InitializeComponent, then BuildLayout. BuildLayout registers the button, workspace-list and
 * toast styles, then puts a two-column grid and a toast overlay into one Panel. The grid holds a
 * dark brand panel and a white form panel. The form panel holds the credentials, selection and
 * pairing stages, and the view model's Is*Stage flags pick which one shows. Text, visibility and
 * commands all bind by path to the inherited DataContext. The Exit button is the one control
 * handled in code-behind, through OnExitClicked.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using System.Text.Json;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Telretor.Desktop.App.Controls;
using Telretor.Desktop.App.ViewModels;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;
using Telretor.Desktop.Infrastructure.Services;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;

namespace Telretor.Desktop.App.Views;

public partial class LoginScreenView : UserControl
{
    /// <summary>
    /// The avares scheme resolves an asset compiled into the Telretor.Desktop.App assembly.
    /// CreateMarkImage reads this URI each time it builds an image, so the header and the selection
    /// stage both depend on this asset being present in the build.
    /// </summary>
    private const string MarkImageUri = "avares://Telretor.Desktop.App/Assets/Icons/telretor_mark.png";

    /// <summary>
    /// The order matters. InitializeComponent runs first, and BuildLayout then assigns Content, so
    /// the code-built tree is what ends up on screen.
    /// </summary>
    public LoginScreenView()
    {
        InitializeComponent();
        // Everything visible comes from BuildLayout. The view has no content until this call
        // returns.
        BuildLayout();
    }

    /// <summary>
    /// The steps run in a fixed order: name and scope, then styles, then the tree, then attaching
    /// and completing the scope. Each later step relies on the earlier ones being in place.
    /// </summary>
    private void BuildLayout()
    {
        // The control's own Name and the name registered in the scope below are the same string,
        // "Root", so both ways of finding the control give the same result.
        Name = "Root";
        // The name scope is built by hand because this view builds its tree in code rather than
        // loading XAML. Registering "Root" lets name lookups and ElementName-style bindings find
        // the control.
        var nameScope = new NameScope();
        nameScope.Register("Root", this);

        // Styles go in before the children are built so each class selector is in place when the
        // first controls attach.
        AddButtonStyles();
        // The workspace item container template is created once, when this style is built. Every
        // matching ListBoxItem then builds its own tree from that one template.
        AddWorkspaceChooserStyles();
        // The toast close button is the only user of these styles. They are added with the others
        // so they exist before CreateNotificationToast builds the button.
        AddToastStyles();

        // A Panel gives all its children the full area and overlaps them, which is what lets the
        // toast float over the grid rather than take a row of its own.
        var root = new Panel();
        // Content is assigned before the children are added. The children still become part of the
        // view, because they are added to the same Panel instance.
        Content = root;
        // Children of a Panel stack in the order they are added. The toast goes in after the grid,
        // and its ZIndex of 110 also keeps it above the form.
        root.Children.Add(CreateMainGrid());
        root.Children.Add(CreateNotificationToast());

        // The scope is attached and completed only after the whole tree exists. Completing it
        // earlier would seal the scope before every child is in the tree.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Three button classes are defined here: primary (solid green), secondary (pale green outline)
    /// and ghost (no chrome). Each has a base rule setting every property, followed by pseudo-class
    /// rules that change only background and border.
    /// </summary>
    private void AddButtonStyles()
    {
        // Primary buttons get MinWidth 170, so short labels such as a sign-in text still produce a
        // wide, even button. The hand cursor marks them as clickable.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginPrimaryButton"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#16A34A")),
                new Setter(TemplatedControl.ForegroundProperty, SolidBrush("#FFFFFF")),
                new Setter(TemplatedControl.BorderBrushProperty, SolidBrush("#16A34A")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(18)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(18, 14)),
                new Setter(Layoutable.MinWidthProperty, 170d),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });
        // Hover darkens the green from #16A34A to #15803D. Only background and border change, so
        // foreground, padding and radius still come from the base rule above.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginPrimaryButton").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#15803D")),
                new Setter(TemplatedControl.BorderBrushProperty, SolidBrush("#15803D"))
            }
        });
        // Pressed goes one step darker than hover, to #166534. That gives three shades in order:
        // rest, hover, pressed.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginPrimaryButton").Class(":pressed"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#166534")),
                new Setter(TemplatedControl.BorderBrushProperty, SolidBrush("#166534"))
            }
        });
        // A button bound to a command is disabled while the command cannot execute, so this
        // opacity of 0.58 is how a busy or invalid state shows on primary buttons. The secondary
        // and ghost classes have no disabled rule in this view.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginPrimaryButton").Class(":disabled"))
        {
            Setters =
            {
                new Setter(Visual.OpacityProperty, 0.58)
            }
        });

        // Secondary buttons are used for Exit, Back, change server and offline sign-in. Their
        // MinWidth of 148 and padding of 16 by 13 are a little smaller than the primary button's
        // 170 and 18 by 14.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginSecondaryButton"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#F0FDF4")),
                new Setter(TemplatedControl.ForegroundProperty, SolidBrush("#166534")),
                new Setter(TemplatedControl.BorderBrushProperty, SolidBrush("#86EFAC")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(18)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(16, 13)),
                new Setter(Layoutable.MinWidthProperty, 148d),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });
        // Hover fills with #DCFCE7 and strengthens the border to #4ADE80. The text colour stays
        // #166534 from the base rule.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginSecondaryButton").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#DCFCE7")),
                new Setter(TemplatedControl.BorderBrushProperty, SolidBrush("#4ADE80"))
            }
        });
        // Pressed goes one shade deeper than hover on both background and border, matching how the
        // primary rules step.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginSecondaryButton").Class(":pressed"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#BBF7D0")),
                new Setter(TemplatedControl.BorderBrushProperty, SolidBrush("#22C55E"))
            }
        });

        // Ghost buttons have no MinWidth, and their border is zeroed, so they shrink to their
        // content. The Advanced options toggle is the one button here that uses the class.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginGhostButton"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.ForegroundProperty, SolidBrush("#16A34A")),
                new Setter(TemplatedControl.BorderBrushProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(14)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(6, 4)),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });
        // Hover only fills the background. The transparent border from the base rule stays, so the
        // button's size does not change.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginGhostButton").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#F0FDF4"))
            }
        });
        // Pressed uses #DCFCE7, one shade deeper than the hover fill.
        Styles.Add(new Style(x => x.OfType<Button>().Class("loginGhostButton").Class(":pressed"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#DCFCE7"))
            }
        });
    }

    /// <summary>
    /// These rules strip the theme's list and item chrome from the workspace chooser, so that the
    /// membership item template alone decides how each card and its selected state look.
    /// </summary>
    private void AddWorkspaceChooserStyles()
    {
        // The list created in CreateSelectionStage also sets this background and border thickness
        // locally. Local values outrank style setters, so this rule matters for any other ListBox
        // given the workspaceChooser class.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("workspaceChooser"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0))
            }
        });
        // Replacing the container template lets the membership item template draw its own card and
        // selected state, and the transparent setters stop the default chrome from showing around
        // it.
        Styles.Add(new Style(x => WorkspaceItem(x))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderBrushProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(TemplatedControl.TemplateProperty, CreateWorkspaceItemContainerTemplate())
            }
        });
        // The hover and selected rules set the same transparent background as the base item rule,
        // so neither state tints the container itself.
        Styles.Add(new Style(x => WorkspaceItem(x).Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent)
            }
        });
        // Selection is still tracked by the ListBox and bound to SelectedMembership. Only its
        // default painting on the container is suppressed here.
        Styles.Add(new Style(x => WorkspaceItem(x).Class(":selected"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent)
            }
        });
        // The item selectors clear the template's content presenter as well as the container,
        // because the default ListBoxItem theme paints hover and selection on
        // PART_ContentPresenter; clearing only the container would leave its highlight showing.
        Styles.Add(new Style(x => WorkspaceItem(x).Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent)
            }
        });
        // This rule clears the presenter's background for the selected state only. It does the
        // same job for selection as the pointerover presenter rule above does for hover.
        Styles.Add(new Style(x => WorkspaceItem(x).Class(":selected").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent)
            }
        });
        // Combined states get their own rules so that the selected-and-hovered and
        // selected-and-focused cases cannot fall back to a theme style with higher specificity.
        Styles.Add(new Style(x => WorkspaceItem(x).Class(":selected").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent)
            }
        });
        // Keyboard focus on a selected item is covered separately. Without this rule, tabbing into
        // the list could bring back a theme highlight on the presenter.
        Styles.Add(new Style(x => WorkspaceItem(x).Class(":selected").Class(":focus").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent)
            }
        });
    }

    /// <summary>
    /// The toast close button is icon-only, so these rules give it no chrome at rest and only a
    /// light fill on hover and press.
    /// </summary>
    private void AddToastStyles()
    {
        // The padding of 4 around a 16 px icon makes a click target of about 24 px, and the corner
        // radius of 12 rounds it into a soft circle.
        Styles.Add(new Style(x => x.OfType<Button>().Class("toastCloseButton"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderBrushProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(4)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });
        // Hover uses #F8FAFC, a near-white that shows only faintly against the toast's white
        // background.
        Styles.Add(new Style(x => x.OfType<Button>().Class("toastCloseButton").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#F8FAFC"))
            }
        });
        // Pressed uses #E2E8F0, which is clearly darker than hover, so the click is visible.
        Styles.Add(new Style(x => x.OfType<Button>().Class("toastCloseButton").Class(":pressed"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, SolidBrush("#E2E8F0"))
            }
        });
    }

    /// <summary>
    /// Matches only ListBoxItems that are direct children of a ListBox with the workspaceChooser
    /// class, so other list boxes keep their theme look. The nullable selector is the one Avalonia
    /// hands to the Style lambda.
    /// </summary>
    private static Selector WorkspaceItem(Selector? selector) =>
        selector.OfType<ListBox>().Class("workspaceChooser").Child().OfType<ListBoxItem>();

    /// <summary>
    /// Only the form side needs instance state. The brand panel is static, and the form panel
    /// reaches the instance through its header's Exit handler and the selection stage.
    /// </summary>
    private Grid CreateMainGrid()
    {
        // The two columns split the width 1.05 to 0.95, so at 1000 px the brand panel gets 525 and
        // the form 475.
        var grid = new Grid
        {
            Background = SolidBrush("#F5F8F4"),
            ColumnDefinitions = new ColumnDefinitions("1.05*,0.95*")
        };
        // CreateBrandPanel sets no column, so its border falls into column 0 by default.
        grid.Children.Add(CreateBrandPanel());
        // CreateFormPanel sets Grid.Column to 1 on its own border, so the order of these two Add
        // calls does not decide which side each panel is on.
        grid.Children.Add(CreateFormPanel());
        return grid;
    }

    /// <summary>
    /// The brand panel shows the company, workspace and summary lines from bindings, plus fixed
    /// note cards. Its text is light on the dark #071426 background.
    /// </summary>
    private static Border CreateBrandPanel()
    {
        // The footer is built into a variable first so Grid.SetRow can be called on it before it
        // is placed in the grid's children.
        var footer = CreateNoteCard(
            "Telretor Desktop signs in with one identity, then loads the correct workspace, branch scope, and role for this session.",
            SolidBrush("#B7C4D8"));
        // Row 2 is the Auto row under the * row, which pins the footer note to the bottom of the
        // brand panel while the stack above stays at the top.
        Grid.SetRow(footer, 2);

        // The main stack sets no row, so it sits in row 0 (Auto). The empty * row in between takes
        // up any extra height.
        var layout = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Children =
            {
                new StackPanel
                {
                    // A spacing of 22 separates the four groups: the names, the headlines, the
                    // summary card and the note cards.
                    Spacing = 22,
                    Children =
                    {
                        new StackPanel
                        {
                            // The company and workspace names sit 10 apart. The workspace name is
                            // green, #17C964, so it stands apart from the white company name.
                            Spacing = 10,
                            Children =
                            {
                                new TextBlock
                                {
                                    // The brand panel binds by path against the inherited
                                    // DataContext. A property the view model does not have just
                                    // leaves the text empty, with no exception.
                                    [!TextBlock.TextProperty] = new Binding("CompanyName"),
                                    FontSize = 34,
                                    FontWeight = FontWeight.Bold,
                                    Foreground = SolidBrush("#FFFFFF")
                                },
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("WorkspaceName"),
                                    FontSize = 18,
                                    Foreground = SolidBrush("#17C964")
                                }
                            }
                        },
                        new StackPanel
                        {
                            Spacing = 10,
                            Children =
                            {
                                new TextBlock
                                {
                                    // LoginHeadline and LoginSubheadline are also bound in the
                                    // credentials stage, so the same text shows on both sides of
                                    // the screen at once.
                                    [!TextBlock.TextProperty] = new Binding("LoginHeadline"),
                                    FontSize = 28,
                                    FontWeight = FontWeight.SemiBold,
                                    Foreground = SolidBrush("#FFFFFF"),
                                    TextWrapping = TextWrapping.Wrap
                                },
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("LoginSubheadline"),
                                    FontSize = 15,
                                    Foreground = SolidBrush("#9FB0C4"),
                                    TextWrapping = TextWrapping.Wrap
                                }
                            }
                        },
                        new Border
                        {
                            Background = SolidBrush("#101D33"),
                            Padding = new Thickness(18),
                            CornerRadius = new CornerRadius(22),
                            BorderBrush = SolidBrush("#1D2C45"),
                            BorderThickness = new Thickness(1),
                            Child = new StackPanel
                            {
                                Spacing = 10,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // The four summary lines sit in one card and each wraps on
                                        // its own. If a property is empty, its TextBlock keeps its
                                        // place but shows nothing.
                                        [!TextBlock.TextProperty] = new Binding("EntitlementSummary"),
                                        Foreground = SolidBrush("#F8FAFC"),
                                        TextWrapping = TextWrapping.Wrap
                                    },
                                    new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("OfflineAvailabilitySummary"),
                                        Foreground = SolidBrush("#D1D9E6"),
                                        TextWrapping = TextWrapping.Wrap
                                    },
                                    new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("ThemeSummary"),
                                        Foreground = SolidBrush("#89A0BC")
                                    },
                                    new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("SupportSummary"),
                                        Foreground = SolidBrush("#89A0BC"),
                                        TextWrapping = TextWrapping.Wrap
                                    }
                                }
                            }
                        },
                        new StackPanel
                        {
                            Spacing = 12,
                            Children =
                            {
                                CreateNoteCard(
                                    "Live dashboard, cashier-ready POS, inventory lookup, receipts, and offline workstation readiness all stay in one native desktop shell.",
                                    SolidBrush("#D1D9E6")),
                                CreateNoteCard(
                                    "First-time workspace access requires a one-time pairing code so the correct workspace can trust this workstation.",
                                    SolidBrush("#D1D9E6"))
                            }
                        }
                    }
                },
                footer
            }
        };

        // The padding of 44 on the outer border is what insets all the brand content, including
        // the footer pinned to row 2.
        return new Border
        {
            Background = SolidBrush("#071426"),
            Padding = new Thickness(44),
            Child = layout
        };
    }

    /// <summary>
    /// The dark card style is fixed, and only the text colour varies. The footer passes the dimmer
    /// #B7C4D8, while the two upper notes pass #D1D9E6.
    /// </summary>
    private static Border CreateNoteCard(string text, IBrush foreground) => new Border
    {
        Padding = new Thickness(14),
        CornerRadius = new CornerRadius(18),
        Background = SolidBrush("#0D1B31"),
        BorderBrush = SolidBrush("#17304F"),
        BorderThickness = new Thickness(1),
        Child = new TextBlock
        {
            Text = text,
            Foreground = foreground,
            TextWrapping = TextWrapping.Wrap
        }
    };

    /// <summary>
    /// The three stages are all in the tree at once, and each is shown only through its own
    /// Is*Stage binding. The view model must keep exactly one of those flags true, or the stages
    /// stack or the form goes blank.
    /// </summary>
    private Border CreateFormPanel()
    {
        // A spacing of 18 applies between every child. Stages hidden through IsVisible take up no
        // layout space, so the gaps close around the one that is showing.
        var content = new StackPanel { Spacing = 18 };
        // The header sits above all three stages and stays visible whichever stage is active.
        content.Children.Add(CreateFormHeader());
        // This stage is static and does not touch instance state. Only the selection stage needs
        // an instance method.
        content.Children.Add(CreateCredentialsStage());
        // The selection stage is built between credentials and pairing, so if the flags ever
        // overlap, the stages stack in that order.
        content.Children.Add(CreateSelectionStage());
        // The pairing stage has no offline option. Its only action is the pair button at the
        // bottom of the stage.
        content.Children.Add(CreatePairingStage());
        // The status box is outside every stage, so StatusText stays visible through every stage
        // change.
        content.Children.Add(new Border
        {
            Background = SolidBrush("#F8FAFC"),
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(18),
            BorderBrush = SolidBrush("#E2E8F0"),
            BorderThickness = new Thickness(1),
            Child = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("StatusText"),
                Foreground = SolidBrush("#475569"),
                TextWrapping = TextWrapping.Wrap
            }
        });

        // The form sits in column 1 beside the brand panel. It is centred vertically and stretched
        // horizontally, so tall windows pad it above and below rather than stretching it.
        return new Border
        {
            [Grid.ColumnProperty] = 1,
            Margin = new Thickness(28),
            Padding = new Thickness(28),
            CornerRadius = new CornerRadius(30),
            Background = SolidBrush("#FFFFFF"),
            BorderBrush = SolidBrush("#DCE7DD"),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Child = content
        };
    }

    /// <summary>
    /// This method is an instance method because the Exit button's Click handler, OnExitClicked,
    /// reads this view's DataContext.
    /// </summary>
    private Grid CreateFormHeader()
    {
        // Exit uses a Click handler instead of a bound command, so it works even when the
        // DataContext is not a LoginScreenViewModel.
        var exitButton = new Button
        {
            [Grid.ColumnProperty] = 1,
            Classes = { "loginSecondaryButton" },
            Content = CreateButtonContent(
                CreateIcon("x", SolidBrush("#166534")),
                new TextBlock { Text = "Exit", Foreground = SolidBrush("#166534") })
        };
        // OnExitClicked decides at click time whether the view model or the desktop lifetime
        // handles the exit.
        exitButton.Click += OnExitClicked;

        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Children =
            {
                new Border
                {
                    // A 54 px tile holds a 28 px mark. That is the same tile style as the 38 px
                    // tile with a 22 px mark in the selection stage.
                    Width = 54,
                    Height = 54,
                    CornerRadius = new CornerRadius(18),
                    Background = SolidBrush("#F0FDF4"),
                    BorderBrush = SolidBrush("#BBF7D0"),
                    BorderThickness = new Thickness(1),
                    Child = CreateMarkImage(28)
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Margin = new Thickness(14, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock
                        {
                            // Host, server and workspace lines are stacked in column 1, with a 14
                            // px gap from the tile. The server and workspace lines wrap, while the
                            // host label does not.
                            [!TextBlock.TextProperty] = new Binding("HostLabel"),
                            FontSize = 13,
                            FontWeight = FontWeight.SemiBold,
                            Foreground = SolidBrush("#1F7A43")
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("ServerSummary"),
                            Foreground = SolidBrush("#334155"),
                            TextWrapping = TextWrapping.Wrap
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("WorkspaceSummary"),
                            Foreground = SolidBrush("#64748B"),
                            TextWrapping = TextWrapping.Wrap
                        }
                    }
                },
                new Grid
                {
                    [Grid.RowProperty] = 1,
                    [Grid.ColumnSpanProperty] = 2,
                    Margin = new Thickness(0, 16, 0, 0),
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new WrapPanel
                        {
                            // ItemHeight 48 gives every header button the same row height, so a
                            // row stays even when the back and change-server buttons replace each
                            // other.
                            HorizontalAlignment = HorizontalAlignment.Left,
                            Orientation = Orientation.Horizontal,
                            ItemHeight = 48,
                            Children =
                            {
                                CreateBackButton("IsSelectionStage"),
                                CreateBackButton("IsPairingStage"),
                                new Button
                                {
                                    Classes = { "loginSecondaryButton" },
                                    [!Button.CommandProperty] = new Binding("ChangeServerCommand"),
                                    [!Visual.IsVisibleProperty] = new Binding("IsCredentialsStage"),
                                    Content = CreateButtonContent(
                                        CreateIcon("house", SolidBrush("#166534")),
                                        new TextBlock
                                        {
                                            [!TextBlock.TextProperty] = new Binding("CustomHostButtonText"),
                                            Foreground = SolidBrush("#166534")
                                        })
                                }
                            }
                        },
                        exitButton
                    }
                }
            }
        };
    }

    /// <summary>
    /// The Back buttons share BackCommand. One button is built per stage flag, so exactly one shows
    /// whenever the selection or pairing stage is active, and none shows on the credentials stage.
    /// </summary>
    private static Button CreateBackButton(string visibilityPath) => new Button
    {
        Classes = { "loginSecondaryButton" },
        [!Button.CommandProperty] = new Binding("BackCommand"),
        [!Visual.IsVisibleProperty] = new Binding(visibilityPath),
        Content = CreateButtonContent(
            CreateIcon("arrow-left", SolidBrush("#166534")),
            new TextBlock { Text = "Back", Foreground = SolidBrush("#166534") })
    };

    /// <summary>
    /// The credentials stage is static. Every input binds by path, and advanced options fold away
    /// behind ShowAdvancedOptions.
    /// </summary>
    private static Border CreateCredentialsStage()
    {
        // The toggle only runs ToggleAdvancedCommand. The panel below shows or hides by
        // ShowAdvancedOptions, so the two stay in step only through the view model.
        var advancedButton = new Button
        {
            Classes = { "loginGhostButton" },
            [!Button.CommandProperty] = new Binding("ToggleAdvancedCommand"),
            HorizontalAlignment = HorizontalAlignment.Left,
            Foreground = SolidBrush("#16A34A"),
            Content = CreateButtonContent(
                CreateIcon("settings-2", SolidBrush("#16A34A")),
                new TextBlock { Text = "Advanced options", Foreground = SolidBrush("#16A34A") })
        };

        // Hidden by default unless ShowAdvancedOptions is true. When it is hidden, BranchCode
        // keeps whatever value it already had.
        var advancedOptions = new Border
        {
            Background = SolidBrush("#F8FAFC"),
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(18),
            BorderBrush = SolidBrush("#E2E8F0"),
            BorderThickness = new Thickness(1),
            [!Visual.IsVisibleProperty] = new Binding("ShowAdvancedOptions"),
            Child = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new TextBlock
                    {
                        // This text explains the branch field, which is the only input inside the
                        // advanced panel.
                        Text = "Advanced options help when the user should open a non-default branch on sign-in.",
                        Foreground = SolidBrush("#64748B"),
                        TextWrapping = TextWrapping.Wrap
                    },
                    new StackPanel
                    {
                        Spacing = 8,
                        Children =
                        {
                            new TextBlock
                            {
                                // This is a plain label with no asterisk, unlike the email and
                                // password labels, which marks branch code as optional.
                                Text = "Branch code",
                                FontWeight = FontWeight.SemiBold,
                                Foreground = SolidBrush("#334155")
                            },
                            new TextBox
                            {
                                [!TextBox.TextProperty] = new Binding("BranchCode"),
                                Watermark = "e.g. KN-MAIN"
                            }
                        }
                    }
                }
            }
        };

        // The whole stage, including both sign-in buttons, hides with IsCredentialsStage. That is
        // why its offline button can bind to the same flag.
        return new Border
        {
            [!Visual.IsVisibleProperty] = new Binding("IsCredentialsStage"),
            Child = new StackPanel
            {
                Spacing = 16,
                Children =
                {
                    new StackPanel
                    {
                        // The headline and subheadline sit 6 apart, tighter than the 16 used
                        // between the field groups below.
                        Spacing = 6,
                        Children =
                        {
                            new TextBlock
                            {
                                // The stage headline is dark and bold here, while the same binding
                                // on the brand panel renders it white and semi-bold.
                                [!TextBlock.TextProperty] = new Binding("LoginHeadline"),
                                FontSize = 28,
                                FontWeight = FontWeight.Bold,
                                Foreground = SolidBrush("#0F172A")
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("LoginSubheadline"),
                                Foreground = SolidBrush("#64748B"),
                                TextWrapping = TextWrapping.Wrap
                            }
                        }
                    },
                    new StackPanel
                    {
                        Spacing = 8,
                        Children =
                        {
                            CreateRequiredLabel("Email address "),
                            new TextBox
                            {
                                [!TextBox.TextProperty] = new Binding("Email"),
                                Watermark = "admin@business.example"
                            }
                        }
                    },
                    new StackPanel
                    {
                        Spacing = 8,
                        Children =
                        {
                            new Grid
                            {
                                // The hint goes in the Auto column, which keeps it flush right
                                // beside the required password label.
                                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                Children =
                                {
                                    CreateRequiredLabel("Password "),
                                    new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 1,
                                        Text = "Desktop-ready account",
                                        Foreground = SolidBrush("#16A34A")
                                    }
                                }
                            },
                            new TextBox
                            {
                                [!TextBox.TextProperty] = new Binding("Password"),
                                PasswordChar = '*',
                                Watermark = "........"
                            }
                        }
                    },
                    advancedButton,
                    advancedOptions,
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 12,
                        Children =
                        {
                            CreatePrimaryActionButton("OnlineLoginCommand", "arrow-right", "IsOnlineIdle", "IsOnlineBusy", "OnlineButtonText"),
                            CreateOfflineLoginButton("IsCredentialsStage")
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// The selection stage is an instance method because it calls CreateWorkspaceMembershipTemplate
    /// for the list's item template.
    /// </summary>
    private Border CreateSelectionStage()
    {
        // TextBox text and ListBox SelectedItem both bind two-way by default in Avalonia. Clicking
        // a card writes SelectedMembership back to the view model, and setting that property there
        // selects the matching card.
        var workspaceList = new ListBox
        {
            Classes = { "workspaceChooser" },
            [!ItemsControl.ItemsSourceProperty] = new Binding("WorkspaceMemberships"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedMembership"),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            ItemTemplate = CreateWorkspaceMembershipTemplate()
        };

        // The selection stage reuses OnlineLoginCommand and the same idle and busy flags as the
        // credentials stage. The command therefore serves both stages, and the view model decides
        // which step it performs.
        return new Border
        {
            [!Visual.IsVisibleProperty] = new Binding("IsSelectionStage"),
            Child = new StackPanel
            {
                Spacing = 16,
                Children =
                {
                    new StackPanel
                    {
                        // The small spacing of 6 keeps the summary close under the
                        // icon-and-headline row.
                        Spacing = 6,
                        Children =
                        {
                            new StackPanel
                            {
                                // The mark tile and headline sit in a horizontal row. Both are
                                // centred vertically, so a wrapped two-line headline stays aligned
                                // with the tile.
                                Orientation = Orientation.Horizontal,
                                Spacing = 12,
                                Children =
                                {
                                    new Border
                                    {
                                        // A 38 px tile with a 22 px image. CreateMarkImage builds
                                        // a separate Bitmap for this one.
                                        Width = 38,
                                        Height = 38,
                                        CornerRadius = new CornerRadius(12),
                                        Background = SolidBrush("#F0FDF4"),
                                        BorderBrush = SolidBrush("#BBF7D0"),
                                        BorderThickness = new Thickness(1),
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Child = CreateMarkImage(22)
                                    },
                                    new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("LoginHeadline"),
                                        FontSize = 28,
                                        FontWeight = FontWeight.Bold,
                                        Foreground = SolidBrush("#0F172A"),
                                        TextWrapping = TextWrapping.Wrap,
                                        VerticalAlignment = VerticalAlignment.Center
                                    }
                                }
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("SelectionSummary"),
                                Foreground = SolidBrush("#64748B"),
                                TextWrapping = TextWrapping.Wrap
                            }
                        }
                    },
                    workspaceList,
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 12,
                        Children =
                        {
                            CreatePrimaryActionButton("OnlineLoginCommand", "arrow-right", "IsOnlineIdle", "IsOnlineBusy", "OnlineButtonText"),
                            CreateOfflineLoginButton("ShowOfflineActionButton")
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// The pairing stage is static. Only PairingSummary and the pairing code are bound, and the
    /// rest is fixed wording.
    /// </summary>
    private static Border CreatePairingStage() => new Border
    {
        [!Visual.IsVisibleProperty] = new Binding("IsPairingStage"),
        Child = new StackPanel
        {
            Spacing = 16,
            Children =
            {
                new StackPanel
                {
                    // The title and explanation are literal text, unlike the other stages, which
                    // bind LoginHeadline.
                    Spacing = 6,
                    Children =
                    {
                        new TextBlock
                        {
                            // TextWrapping lets this long title break onto several lines when the
                            // form column is narrow.
                            Text = "Pair this workspace to the workstation",
                            FontSize = 28,
                            FontWeight = FontWeight.Bold,
                            Foreground = SolidBrush("#0F172A"),
                            TextWrapping = TextWrapping.Wrap
                        },
                        new TextBlock
                        {
                            Text = "Desktop pairing is required the first time this workstation opens a workspace.",
                            Foreground = SolidBrush("#64748B"),
                            TextWrapping = TextWrapping.Wrap
                        }
                    }
                },
                new Border
                {
                    Background = SolidBrush("#F8FAFC"),
                    Padding = new Thickness(16),
                    CornerRadius = new CornerRadius(20),
                    BorderBrush = SolidBrush("#E2E8F0"),
                    BorderThickness = new Thickness(1),
                    Child = new StackPanel
                    {
                        Spacing = 8,
                        Children =
                        {
                            new TextBlock
                            {
                                // The card labels the bound PairingSummary line, which is shown
                                // larger and bold under it.
                                Text = "Selected workspace",
                                FontWeight = FontWeight.SemiBold,
                                Foreground = SolidBrush("#334155")
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("PairingSummary"),
                                FontSize = 18,
                                FontWeight = FontWeight.SemiBold,
                                Foreground = SolidBrush("#0F172A"),
                                TextWrapping = TextWrapping.Wrap
                            },
                            new TextBlock
                            {
                                Text = "Use the one-time code generated from Workspace Integrations in the current workspace.",
                                Foreground = SolidBrush("#64748B"),
                                TextWrapping = TextWrapping.Wrap
                            }
                        }
                    }
                },
                new StackPanel
                {
                    Spacing = 8,
                    Children =
                    {
                        CreateRequiredLabel("Desktop pairing code "),
                        new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("PairingCode"),
                            Watermark = "ABCD-EFGH-JKLM"
                        }
                    }
                },
                CreatePrimaryActionButton("PairWorkspaceCommand", "link-2", "IsPairingIdle", "IsPairingBusy", "PairWorkspaceButtonText")
            }
        }
    };

    /// <summary>
    /// The idle icon and the spinner both sit in the button. The view model must keep the idle and
    /// busy flags mutually exclusive, or both glyphs show, or neither. The busy flag both shows the
    /// spinner and starts it spinning.
    /// </summary>
    private static Button CreatePrimaryActionButton(string commandPath, string iconName, string idlePath, string busyPath, string textPath) => new Button
    {
        Classes = { "loginPrimaryButton" },
        [!Button.CommandProperty] = new Binding(commandPath),
        Content = CreateButtonContent(
            new LucideIcon
            {
                IconName = iconName,
                Width = 16,
                Height = 16,
                IconBrush = SolidBrush("#FFFFFF"),
                [!Visual.IsVisibleProperty] = new Binding(idlePath)
            },
            new LucideIcon
            {
                IconName = "loader-circle",
                Width = 16,
                Height = 16,
                IconBrush = SolidBrush("#FFFFFF"),
                [!LucideIcon.SpinProperty] = new Binding(busyPath),
                [!Visual.IsVisibleProperty] = new Binding(busyPath)
            },
            new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding(textPath),
                Foreground = SolidBrush("#FFFFFF")
            })
    };

    /// <summary>
    /// The visibility path is passed in because the credentials stage shows offline sign-in
    /// whenever that stage is visible, while the selection stage shows it only when
    /// ShowOfflineActionButton allows.
    /// </summary>
    private static Button CreateOfflineLoginButton(string visibilityPath) => new Button
    {
        Classes = { "loginSecondaryButton" },
        [!Button.CommandProperty] = new Binding("OfflineLoginCommand"),
        [!Visual.IsVisibleProperty] = new Binding(visibilityPath),
        Content = CreateButtonContent(
            CreateIcon("hard-drive-download", SolidBrush("#166534")),
            new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("OfflineButtonText"),
                Foreground = SolidBrush("#166534")
            })
    };

    /// <summary>
    /// The toast is a 390 px card fixed to the top right, with a 24 px margin. It has an accent
    /// tile, title and message, and a close button in an Auto, star, Auto grid. Its shadow string
    /// reads as x offset, y offset, blur, spread and then an #AARRGGBB colour.
    /// </summary>
    private static Border CreateNotificationToast()
    {
        // The icon name, icon brush, tile background and border are all bound, so a single toast
        // can show any severity with the icon and colours the view model supplies.
        var accent = new Border
        {
            Width = 48,
            Height = 48,
            CornerRadius = new CornerRadius(16),
            [!Border.BackgroundProperty] = new Binding("NotificationAccentBackground"),
            [!Border.BorderBrushProperty] = new Binding("NotificationBorderBrush"),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new LucideIcon
            {
                [!LucideIcon.IconNameProperty] = new Binding("NotificationIconName"),
                Width = 22,
                Height = 22,
                [!LucideIcon.IconBrushProperty] = new Binding("NotificationAccentBrush"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };

        // The text sits in the star column, so a long message wraps inside the fixed 390 px width,
        // while the accent tile and close button keep their Auto widths.
        var text = new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            Margin = new Thickness(14, 0, 0, 0),
            Spacing = 4,
            Children =
            {
                new TextBlock
                {
                    // The title does not wrap, so a very long title is cut off at the toast's edge
                    // rather than pushing the close button out.
                    [!TextBlock.TextProperty] = new Binding("NotificationTitle"),
                    FontSize = 18,
                    FontWeight = FontWeight.Bold,
                    Foreground = SolidBrush("#0F172A")
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("NotificationMessage"),
                    Foreground = SolidBrush("#64748B"),
                    TextWrapping = TextWrapping.Wrap
                }
            }
        };

        // Closing goes through DismissNotificationCommand. The toast hides only when the view
        // model turns HasNotification false.
        var closeButton = new Button
        {
            [Grid.ColumnProperty] = 2,
            Classes = { "toastCloseButton" },
            [!Button.CommandProperty] = new Binding("DismissNotificationCommand"),
            Margin = new Thickness(14, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Content = CreateIcon("x", SolidBrush("#94A3B8"))
        };

        // The toast is always in the tree and only its visibility follows HasNotification. Its
        // border and accent brushes are bound, so the view model switches severity colours without
        // rebuilding anything.
        return new Border
        {
            [!Visual.IsVisibleProperty] = new Binding("HasNotification"),
            Width = 390,
            Margin = new Thickness(0, 24, 24, 0),
            Padding = new Thickness(18),
            CornerRadius = new CornerRadius(22),
            Background = SolidBrush("#FFFFFF"),
            [!Border.BorderBrushProperty] = new Binding("NotificationBorderBrush"),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            ZIndex = 110,
            BoxShadow = BoxShadows.Parse("0 24 60 0 #26152336"),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Children = { accent, text, closeButton }
            }
        };
    }

    /// <summary>
    /// Builds label text, then a space, then a red asterisk. The callers already end their text
    /// with a space, so the label renders with two spaces before the asterisk, as in "Password  *".
    /// </summary>
    private static TextBlock CreateRequiredLabel(string text) => new TextBlock
    {
        FontWeight = FontWeight.SemiBold,
        Foreground = SolidBrush("#334155"),
        Inlines =
        {
            new Run(text),
            " ",
            new Run("*") { Foreground = SolidBrush("#EF4444") }
        }
    };

    /// <summary>
    /// The params array lets callers pass any mix of icons and text. Children appear left to right
    /// in the order they are given, 8 apart.
    /// </summary>
    private static StackPanel CreateButtonContent(params Control[] children)
    {
        // A spacing of 8 matches the gap used inside the exit dialog's button labels.
        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        // An Avalonia control can have only one parent, so each element passed here must be new.
        // Every caller in this view builds fresh icons and text blocks for each button.
        content.Children.AddRange(children);
        // The returned panel becomes the button's Content, so the button's
        // HorizontalContentAlignment style positions the whole row, icon and text together.
        return content;
    }

    /// <summary>
    /// Icons here are 16 by 16, the same size the primary action buttons use, so icons on secondary
    /// and primary buttons line up at one size.
    /// </summary>
    private static LucideIcon CreateIcon(string iconName, IBrush brush) => new LucideIcon
    {
        IconName = iconName,
        Width = 16,
        Height = 16,
        IconBrush = brush
    };

    /// <summary>
    /// Each call opens the asset stream again and decodes a new Bitmap. The header (28) and the
    /// selection stage (22) each get their own instance. A bad URI or a missing asset throws while
    /// the layout is being built.
    /// </summary>
    private static Image CreateMarkImage(double size) => new Image
    {
        Source = new Bitmap(AssetLoader.Open(new Uri(MarkImageUri))),
        Width = size,
        Height = size,
        Stretch = Stretch.Uniform,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center
    };

    /// <summary>
    /// Color.Parse accepts #RRGGBB and #AARRGGBB and throws on anything else, so a mistyped literal
    /// fails as soon as the view is constructed. The brushes are immutable, which lets the same
    /// brush be shared across styles.
    /// </summary>
    private static IBrush SolidBrush(string hex) => new ImmutableSolidColorBrush(Color.Parse(hex));

    /// <summary>
    /// Exit prefers the view model so it can run its own shutdown steps. If there is no
    /// LoginScreenViewModel, it falls back to shutting down the classic desktop lifetime. With no such
    /// lifetime, for example on a single-view platform, the click does nothing.
    /// </summary>
    private void OnExitClicked(object? sender, RoutedEventArgs e)
    {
        // The pattern match also returns false when DataContext is null, which sends the click to
        // the fallback below.
        if (DataContext is LoginScreenViewModel viewModel)
        {
            // The view model's exit runs instead of the lifetime shutdown, not in addition to it.
            viewModel.ExitApplication();
            // Returning here keeps the lifetime shutdown from also running after the view model
            // has handled the exit.
            return;
        }

        // The global:: prefix keeps Avalonia.Application from being resolved against a nearer name
        // in the Telretor namespaces.
        var desktopLifetime = global::Avalonia.Application.Current?.ApplicationLifetime
            as global::Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;

        // Shutdown ends the classic desktop lifetime, which closes the app's windows. The
        // null-conditional call makes this a no-op when no such lifetime exists.
        desktopLifetime?.Shutdown();
    }
}
