/*
 * Each static helper opens one MudBlazor component on a RenderTreeBuilder, sets its parameters
 * from the arguments, and closes it, so that the component's type argument T is taken from the
 * values the caller passes rather than written out. Each argument comes with its own sequence
 * number, and seq belongs to the component frame itself. Within a method the calls must keep their
 * order: open, parameters, an optional reference capture, then close. The table helper also hands
 * back a typed reference to the component, while the checkbox helpers differ only in which
 * parameters they set.
 */
#pragma warning disable 1591
namespace __Blazor.SharedUserInterface.Pages.AutoRelistRules
{
    #line default
    internal static class TypeInference
    {
        /// <summary>
        /// T is inferred jointly from Items, SelectedItem, SelectedItemChanged, RowStyleFunc and
        /// RowTemplate, so all of them must agree on one element type. For example, a
        /// List&lt;string&gt; passed as Items makes T string, and SelectedItem must then be a
        /// string too. RowStyleFunc takes an item and an int and returns a style string.
        /// </summary>
        public static void CreateMudTable_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<T> __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::System.Boolean __arg2, int __seq3, global::System.Boolean __arg3, int __seq4, global::System.Boolean __arg4, int __seq5, global::System.Boolean __arg5, int __seq6, global::System.String __arg6, int __seq7, global::System.Boolean __arg7, int __seq8, global::System.String __arg8, int __seq9, global::System.Func<T, global::System.Int32, global::System.String> __arg9, int __seq10, T __arg10, int __seq11, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg11, int __seq12, global::Microsoft.AspNetCore.Components.RenderFragment __arg12, int __seq13, global::Microsoft.AspNetCore.Components.RenderFragment<T> __arg13, int __seq14, global::Microsoft.AspNetCore.Components.RenderFragment __arg14, int __seq15, global::System.Action<global::MudBlazor.MudTable<T>> __arg15)
        {
        // Every following parameter attaches to this component frame until CloseComponent.
        __builder.OpenComponent<global::MudBlazor.MudTable<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudTable<T>.Items), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudTable<T>.MultiSelection), __arg1);
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudTable<T>.Bordered), __arg2);
        __builder.AddComponentParameter(__seq3, nameof(global::MudBlazor.MudTable<T>.Dense), __arg3);
        __builder.AddComponentParameter(__seq4, nameof(global::MudBlazor.MudTable<T>.Hover), __arg4);
        __builder.AddComponentParameter(__seq5, nameof(global::MudBlazor.MudTable<T>.Striped), __arg5);
        __builder.AddComponentParameter(__seq6, nameof(global::MudBlazor.MudTable<T>.Height), __arg6);
        __builder.AddComponentParameter(__seq7, nameof(global::MudBlazor.MudTable<T>.FixedHeader), __arg7);
        __builder.AddComponentParameter(__seq8, nameof(global::MudBlazor.MudTable<T>.Style), __arg8);
        __builder.AddComponentParameter(__seq9, nameof(global::MudBlazor.MudTable<T>.RowStyleFunc), __arg9);
        // SelectedItem and SelectedItemChanged form a pair: the table shows the given item as
        // selected and reports a new selection through the callback of the same T.
        __builder.AddComponentParameter(__seq10, nameof(global::MudBlazor.MudTable<T>.SelectedItem), __arg10);
        __builder.AddComponentParameter(__seq11, nameof(global::MudBlazor.MudTable<T>.SelectedItemChanged), __arg11);
        // HeaderContent and PagerContent are plain RenderFragments and play no part in choosing T.
        // RowTemplate is a RenderFragment<T> and receives one item per row.
        __builder.AddComponentParameter(__seq12, nameof(global::MudBlazor.MudTable<T>.HeaderContent), __arg12);
        __builder.AddComponentParameter(__seq13, nameof(global::MudBlazor.MudTable<T>.RowTemplate), __arg13);
        __builder.AddComponentParameter(__seq14, nameof(global::MudBlazor.MudTable<T>.PagerContent), __arg14);
        // The reference capture comes after all parameters, because the builder expects parameters
        // to follow the open frame directly. The builder passes the instance as object, and the
        // cast to MudTable<T> lets __arg15 store a typed reference for later calls on the table.
        __builder.AddComponentReferenceCapture(__seq15, (__value) => {
             __arg15((global::MudBlazor.MudTable<T>)__value);
        }
        );
        // Ends the component frame that was opened with seq. Omitting it would leave later frames
        // nested inside the table.
        __builder.CloseComponent();
    }
        /// <summary>
        /// Checkbox with an extra CSS class. Value is of type T, so T follows whatever value is
        /// passed, such as a bool.
        /// </summary>
        public static void CreateMudCheckBox_1<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.Boolean __arg2)
        {
        __builder.OpenComponent<global::MudBlazor.MudCheckBox<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudCheckBox<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudCheckBox<T>.Class), __arg1);
        // With Disabled true, the box still shows Value but cannot be toggled.
        __builder.AddComponentParameter(__seq2, nameof(global::MudBlazor.MudCheckBox<T>.Disabled), __arg2);
        __builder.CloseComponent();
    }
        /// <summary>
        /// This and the helpers below pass only Value and Disabled, with no change callback, so a
        /// click is not reported back to the caller.
        /// </summary>
        public static void CreateMudCheckBox_2<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.Boolean __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudCheckBox<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudCheckBox<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudCheckBox<T>.Disabled), __arg1);
        __builder.CloseComponent();
    }
        /// <summary>
        /// Builds the same two frames as the helper above. Each numbered variant has its own T, so
        /// two call sites can bind values of different types.
        /// </summary>
        public static void CreateMudCheckBox_3<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.Boolean __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudCheckBox<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudCheckBox<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudCheckBox<T>.Disabled), __arg1);
        __builder.CloseComponent();
    }
        /// <summary>
        /// Identical in shape to the helpers around it, so a change to the checkbox parameters has
        /// to be repeated in each variant.
        /// </summary>
        public static void CreateMudCheckBox_4<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.Boolean __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudCheckBox<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudCheckBox<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudCheckBox<T>.Disabled), __arg1);
        __builder.CloseComponent();
    }
        /// <summary>
        /// Passes Value and Disabled only, as in the previous variants.
        /// </summary>
        public static void CreateMudCheckBox_5<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.Boolean __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudCheckBox<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudCheckBox<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudCheckBox<T>.Disabled), __arg1);
        __builder.CloseComponent();
    }
        /// <summary>
        /// Uses the same open, Value, Disabled and close order as the other checkbox helpers. Its
        /// sequence numbers come from the caller, so they must stay stable between renders.
        /// </summary>
        public static void CreateMudCheckBox_6<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.Boolean __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudCheckBox<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudCheckBox<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudCheckBox<T>.Disabled), __arg1);
        __builder.CloseComponent();
    }
    }
}
#pragma warning restore 1591
