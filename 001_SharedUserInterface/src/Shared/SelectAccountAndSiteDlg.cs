/*
 * Shows a dialog that places SelectAccount and SelectSite side by side and two-way binds their
 * choices to SelectedAccount and SelectedSite. Select closes the cascaded MudDialog with an OK
 * result, and Cancel cancels it. The OK result joins the two values with a colon: account "A" and
 * site "US" give "A:US", and with no site chosen it is "A:", because concatenating a null string
 * adds nothing. References to both child components are captured for code in the same assembly.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace SharedUserInterface.Shared
{

	public class SelectAccountAndSiteDlg : BasePage
	{
		public SelectAccountAndSiteDlg() : base(false)
		{
		}

		internal SelectAccount SelectAccountRef;
		internal SelectSite SelectSiteRef;

		/// <summary>
		/// Cascaded by MudBlazor when this component is shown as a dialog; OnCancel and OnSelect
		/// both depend on it.
		/// </summary>
		[CascadingParameter]
		MudDialogInstance MudDialog { get; set; }

		[Parameter]
		public string? SelectedAccount { get; set; }
		[Parameter]
		public string? SelectedSite { get; set; }

		void OnCancel()
		{
			MudDialog.Cancel();
		}

		void OnSelect()
		{
			// Uses whatever values the child components last reported through their change
			// callbacks.
			MudDialog.Close(DialogResult.Ok(SelectedAccount + ":" + SelectedSite));
		}

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync().ConfigureAwait(false);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudDialog>(0);
			builder.AddAttribute(1, "DialogContent", (RenderFragment)(contentBuilder =>
			{
				contentBuilder.OpenComponent<MudGrid>(2);
				contentBuilder.AddAttribute(3, "Spacing", 4);
				contentBuilder.AddAttribute(4, "Class", "mb-4");
				contentBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(gridBuilder =>
				{
					// Account Selection
					gridBuilder.OpenComponent<MudItem>(6);
					gridBuilder.AddAttribute(7, "xs", 12);
					gridBuilder.AddAttribute(8, "md", 6);
					gridBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemBuilder =>
					{
						itemBuilder.OpenComponent<SelectAccount>(10);
						itemBuilder.AddAttribute(11, "SelectedAccount", SelectedAccount);
						// Writing the field in the callback keeps OnSelect's result matched to the
						// child's current choice, and creating the callback with this as receiver
						// re-renders the dialog.
						itemBuilder.AddAttribute(12, "SelectedAccountChanged", EventCallback.Factory.Create<string>(this, value => SelectedAccount = value));
						// The reference is assigned when the child is rendered, so it stays null
						// until the first render.
						itemBuilder.AddComponentReferenceCapture(13, value => SelectAccountRef = (SelectAccount)value);
						itemBuilder.CloseComponent();
					}));
					gridBuilder.CloseComponent();

					// Site Selection
					gridBuilder.OpenComponent<MudItem>(15);
					gridBuilder.AddAttribute(16, "xs", 12);
					gridBuilder.AddAttribute(17, "md", 6);
					gridBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(itemBuilder =>
					{
						itemBuilder.OpenComponent<SelectSite>(19);
						itemBuilder.AddAttribute(20, "SelectedSite", SelectedSite);
						// The site uses the same binding pattern, so the selected site in OnSelect
						// follows the SelectSite child.
						itemBuilder.AddAttribute(21, "SelectedSiteChanged", EventCallback.Factory.Create<string>(this, value => SelectedSite = value));
						itemBuilder.AddComponentReferenceCapture(22, value => SelectSiteRef = (SelectSite)value);
						itemBuilder.CloseComponent();
					}));
					gridBuilder.CloseComponent();
				}));
				contentBuilder.CloseComponent();
			}));
			builder.AddAttribute(23, "DialogActions", (RenderFragment)(actionsBuilder =>
			{
				actionsBuilder.OpenComponent<MudButton>(24);
				actionsBuilder.AddAttribute(25, "Color", Color.Primary);
				actionsBuilder.AddAttribute(26, "Variant", Variant.Filled);
				actionsBuilder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelect));
				actionsBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(buttonBuilder =>
				{
					buttonBuilder.AddContent(29, "Select");
				}));
				actionsBuilder.CloseComponent();

				actionsBuilder.OpenComponent<MudButton>(31);
				actionsBuilder.AddAttribute(32, "Color", Color.Secondary);
				actionsBuilder.AddAttribute(33, "Variant", Variant.Outlined);
				actionsBuilder.AddAttribute(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
				actionsBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(buttonBuilder =>
				{
					buttonBuilder.AddContent(36, "Cancel");
				}));
				actionsBuilder.CloseComponent();
			}));
			builder.CloseComponent();
		}
	}

}
