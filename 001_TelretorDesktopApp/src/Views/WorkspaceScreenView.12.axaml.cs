using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Telretor.DevTools.Collaboration;
using Telretor.Desktop.App.ViewModels;
using System.Text.Json;
using Avalonia.Media;
using Telretor.DevTools.Api.Sdk.Models;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
}
