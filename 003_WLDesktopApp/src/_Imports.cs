/*
 * Global using directives put WPF, Blazor, MudBlazor, localization, JS interop and shared UI
 * namespaces in scope for every C# file in the project. Warning 0105 reports a duplicated using
 * directive, so it is disabled around each group. This lets the repeated static import of
 * RenderMode stand without a warning.
 */
global using System.CodeDom.Compiler;
global using System.ComponentModel;
global using System.ComponentModel.DataAnnotations;
global using System.Diagnostics;
global using System.Diagnostics.CodeAnalysis;
global using System.Windows;
global using System.Windows.Controls;
global using System.Windows.Data;
global using System.Windows.Documents;
global using System.Windows.Ink;
global using System.Windows.Input;
global using System.Windows.Markup;
global using System.Windows.Media;
global using System.Windows.Media.Animation;
global using System.Windows.Shapes;
global using System.Windows.Controls.Primitives;
global using System.Net.Http;
global using System.Collections.Generic;
global using MudBlazor;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Authorization;
global using Microsoft.AspNetCore.Components.Forms;
#pragma warning restore 0105
#pragma warning disable 0105
global using System.Threading.Tasks;
global using Microsoft.Extensions.Localization;
#pragma warning restore 0105
#pragma warning disable 0105
global using SharedUserInterface;
#pragma warning restore 0105
#pragma warning disable 0105
global using System.Net.Http.Json;
global using Microsoft.AspNetCore.Components.Routing;
#pragma warning restore 0105
#pragma warning disable 0105
global using static Microsoft.AspNetCore.Components.Web.RenderMode;
global using Microsoft.AspNetCore.Components.Web;
global using static Microsoft.AspNetCore.Components.Web.RenderMode;
global using SharedUserInterface.Shared;
global using Microsoft.AspNetCore.Components.Web.Virtualization;
global using Microsoft.JSInterop;
#pragma warning restore 0105
#pragma warning disable 0105
global using WLDesktopApp;
#pragma warning restore 0105

namespace WLDesktopApp
{
    /// <summary>
    /// Derives from ComponentBase but declares no members, so it renders nothing if used as a
    /// component.
    /// </summary>
    public class _Imports : Microsoft.AspNetCore.Components.ComponentBase
    {
    }
}
