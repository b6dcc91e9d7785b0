#pragma warning disable 1591
namespace __Blazor.SharedUserInterface.Pages.ActivityLogs
{
    #line default
    /// <summary>
    /// Same pattern for the log filter: generic, so the option value type T is inferred from each
    /// call.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Value and ValueChanged share one T. Together they let the chosen filter flow back to the
        /// page.
        /// </summary>
        public static void CreateMudSelect_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::MudBlazor.Variant __arg1, int __seq2, global::System.Boolean __arg2, int __seq3, global::MudBlazor.Margin __arg3, int __seq4, global::System.Boolean __arg4, int __seq5, global::System.Boolean __arg5, int __seq6, T __arg6, int __seq7, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg7, int __seq8, global::Microsoft.AspNetCore.Components.RenderFragment __arg8)
        {
        __builder.OpenComponent<global::MudBlazor.MudSelect<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudSelect<T>.Label), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudSelect<T>.Variant), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudSelect<T>.Dense), __arg2);
        __builder.AddComponentParameter(__seq3, nameof(global::MudBlazor.MudSelect<T>.Margin), __arg3);
        __builder.AddComponentParameter(__seq4, nameof(global::MudBlazor.MudSelect<T>.Clearable), __arg4);
        __builder.AddComponentParameter(__seq5, nameof(global::MudBlazor.MudSelect<T>.Strict), __arg5);
        __builder.AddComponentParameter(__seq6, nameof(global::MudBlazor.MudSelect<T>.Value), __arg6);
        __builder.AddComponentParameter(__seq7, nameof(global::MudBlazor.MudSelect<T>.ValueChanged), __arg7);
        __builder.AddComponentParameter(__seq8, nameof(global::MudBlazor.MudSelect<T>.ChildContent), __arg8);
        __builder.CloseComponent();
    }
        /// <summary>
        /// One option. Its T must match the enclosing MudSelect&lt;T&gt;, or the item is not
        /// matched to that select. ChildContent is the visible label.
        /// </summary>
        public static void CreateMudSelectItem_1<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::Microsoft.AspNetCore.Components.RenderFragment __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudSelectItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudSelectItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudSelectItem<T>.ChildContent), __arg1);
        __builder.CloseComponent();
    }
    }
}
#pragma warning restore 1591
