/*
 * Builds the page's component tree: a container and grid holding usage hints and a view type area
 * that depends on AllowFolderSeparation. It also holds an add-top-level button, a row of buttons
 * shown only while a folder is selected, and the folder tree wrapped in a right-click menu. Button
 * and menu clicks call SaveFolder, DeleteFolder or SetAsTopLevelFolder, which all act on
 * SelectedFolder. Each tree item wires the browser drag events to the drag handlers. The numeric
 * sequence arguments identify each position in the tree so the renderer can match frames between
 * renders, so they must stay unique and stable.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Types;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Pages;

public partial class ManageFolders
{
    /// <summary>
    /// Runs on every render, so each branch below reflects the state at that moment:
    /// AllowFolderSeparation, SelectedFolder and AvailableUserManagedFolders decide which parts
    /// appear.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudContainer>(0);
        // Horizontal padding is removed on small screens and added from the md breakpoint up, with
        // the container centred.
        __builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        __builder.AddAttribute(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
        // Every page item is a MudItem cell of this grid; xs 12 makes each take a full row on
        // small screens.
        __builder2.OpenComponent<MudGrid>(3);
        __builder2.AddComponentParameter(4, "Spacing", 1);
        __builder2.AddComponentParameter(5, "Class", "pa-4");
        __builder2.AddAttribute(6, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
        // The hints occupy a full-width row at every breakpoint.
        __builder3.OpenComponent<MudItem>(7);
        __builder3.AddComponentParameter(8, "xs", 12);
        __builder3.AddAttribute(9, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            // The hints describe the interaction model: left-click selects, right-click opens the
            // menu, and dragging onto a folder changes its parent.
            __builder4.AddMarkupContent(10, "<div><ul><li style=\"list-style: circle\">Click on a folder to select it</li>\r\n                    <li style=\"list-style: circle\">Right-Click on a Selected folder to see options</li>\r\n                    <li style=\"list-style: circle\">To change parent, drag the folder and drop on to its desired parent folder</li></ul></div>");
        }
        ));
        __builder3.CloseComponent();
        // True only when preferences loaded and allow separate folders per view; then the view
        // type selector is shown, otherwise a note and no selector.
        if (AllowFolderSeparation)
        {__builder3.OpenComponent<MudItem>(11);
        __builder3.AddComponentParameter(12, "xs", 12);
        __builder3.AddAttribute(13, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            __builder4.OpenComponent<MudText>(14);
            __builder4.AddComponentParameter(15, "Typo", Typo.subtitle2);
            __builder4.AddAttribute(16, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddMarkupContent(17, "Your preferences indicate that you are having separate \r\n                    folders for Listings, Listing Templates and Sales.\r\n                ");
            }
            ));
            __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        __builder3.AddMarkupContent(18, "\r\n            ");
        // md 4 gives the selector a third of the twelve-column row on medium and larger screens.
        __builder3.OpenComponent<MudItem>(19);
        __builder3.AddComponentParameter(20, "xs", 12);
        __builder3.AddComponentParameter(21, "md", 4);
        __builder3.AddAttribute(22, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            // The dropdown is bound to SelectedViewType, whose setter starts FetchFolders, so
            // picking a view reloads the tree for that view.
            __builder4.OpenComponent<MudSelect<ViewTypeEnum>>(23);
            __builder4.AddComponentParameter(24, "Label", "Select View Type");
            __builder4.AddComponentParameter(25, "Variant", global::MudBlazor.Variant.Outlined);
            __builder4.AddComponentParameter(26, "AnchorOrigin", global::MudBlazor.Origin.BottomLeft);
            __builder4.AddComponentParameter(27, "Dense", true);
            __builder4.AddComponentParameter(28, "FullWidth", true);
            __builder4.AddComponentParameter(29, "Margin", global::MudBlazor.Margin.Dense);
            __builder4.AddComponentParameter(30, "Color", global::MudBlazor.Color.Secondary);
            __builder4.AddComponentParameter(31, "Value", SelectedViewType);
            // The callback assigns the chosen enum value; the page re-renders right after it runs,
            // before the started fetch has returned.
            __builder4.AddComponentParameter(32, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedViewType = __value, SelectedViewType)));
            __builder4.AddAttribute(33, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.OpenComponent<MudSelectItem<ViewTypeEnum>>(34);
                // Each item maps a label to an enum value; the label Sales corresponds to
                // TransactionView.
                __builder5.AddComponentParameter(35, "Value", DordaNix.Library.Types.ViewTypeEnum.ListingTemplateView);
                __builder5.AddAttribute(36, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                    __builder6.AddContent(37, "Listing Template");
                }
                ));
                __builder5.CloseComponent();
                __builder5.AddMarkupContent(38, "\r\n                    ");
                __builder5.OpenComponent<MudSelectItem<ViewTypeEnum>>(39);
                __builder5.AddComponentParameter(40, "Value", DordaNix.Library.Types.ViewTypeEnum.ListingView);
                __builder5.AddAttribute(41, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                    __builder6.AddContent(42, "Listing");
                }
                ));
                __builder5.CloseComponent();
                __builder5.AddMarkupContent(43, "\r\n                    ");
                __builder5.OpenComponent<MudSelectItem<ViewTypeEnum>>(44);
                __builder5.AddComponentParameter(45, "Value", DordaNix.Library.Types.ViewTypeEnum.TransactionView);
                __builder5.AddAttribute(46, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                    __builder6.AddContent(47, "Sales");
                }
                ));
                __builder5.CloseComponent();
            }
            ));
            __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        }
        else
        {__builder3.OpenComponent<MudItem>(48);
        __builder3.AddComponentParameter(49, "xs", 12);
        __builder3.AddAttribute(50, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            __builder4.OpenComponent<MudText>(51);
            __builder4.AddComponentParameter(52, "Typo", Typo.subtitle2);
            __builder4.AddAttribute(53, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddMarkupContent(54, "Your preferences indicate that you are having same folders for Listings,\r\n                    Listing Templates and Sales.\r\n                ");
            }
            ));
            __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        }
        // Always visible, because ADDROOT is the one action SaveFolder allows without a selection.
        __builder3.OpenComponent<MudItem>(55);
        __builder3.AddComponentParameter(56, "xs", 12);
        // md 3 is a quarter of the twelve-column row.
        __builder3.AddComponentParameter(57, "md", 3);
        __builder3.AddAttribute(58, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            __builder4.OpenComponent<MudButton>(59);
            __builder4.AddComponentParameter(60, "Color", Color.Secondary);
            __builder4.AddComponentParameter(61, "Variant", Variant.Outlined);
            __builder4.AddComponentParameter(62, "Style", "margin-top:6px;");
            // ADDROOT opens the name dialog and creates a folder with no parent id.
            __builder4.AddComponentParameter(63, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SaveFolder(global::SharedUserInterface.Pages.ManageFolders.FolderAction.ADDROOT))
            );
            __builder4.AddAttribute(64, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(65, "Add a top level folder");
            }
            ));
            __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        // These buttons appear only while a folder is selected; each successful reload in
        // FetchFolders clears the selection and hides them again.
        if (SelectedFolder != null)
        {__builder3.OpenComponent<MudItem>(66);
        __builder3.AddComponentParameter(67, "xs", 12);
        __builder3.AddComponentParameter(68, "md", 2);
        __builder3.AddAttribute(69, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            __builder4.OpenComponent<MudButton>(70);
            __builder4.AddComponentParameter(71, "Color", Color.Secondary);
            __builder4.AddComponentParameter(72, "Variant", Variant.Outlined);
            __builder4.AddComponentParameter(73, "Style", "margin-top:6px;");
            // Adds a child of the selected folder through SaveFolder's ADDSUBFOLDER path.
            __builder4.AddComponentParameter(74, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SaveFolder(global::SharedUserInterface.Pages.ManageFolders.FolderAction.ADDSUBFOLDER))
            );
            __builder4.AddAttribute(75, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(76, "Add Sub folder");
            }
            ));
            __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        __builder3.AddMarkupContent(77, "\r\n            ");
        __builder3.OpenComponent<MudItem>(78);
        __builder3.AddComponentParameter(79, "xs", 12);
        __builder3.AddComponentParameter(80, "md", 2);
        __builder3.AddAttribute(81, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            __builder4.OpenComponent<MudButton>(82);
            __builder4.AddComponentParameter(83, "Color", Color.Secondary);
            __builder4.AddComponentParameter(84, "Variant", Variant.Outlined);
            __builder4.AddComponentParameter(85, "Style", "margin-top:6px;");
            // Opens the rename dialog pre-filled with the selected folder's title.
            __builder4.AddComponentParameter(86, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SaveFolder(global::SharedUserInterface.Pages.ManageFolders.FolderAction.RENAME))
            );
            __builder4.AddAttribute(87, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(88, "Rename folder");
            }
            ));
            __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        __builder3.AddMarkupContent(89, "\r\n            ");
        __builder3.OpenComponent<MudItem>(90);
        __builder3.AddComponentParameter(91, "xs", 12);
        __builder3.AddComponentParameter(92, "md", 2);
        __builder3.AddAttribute(93, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            __builder4.OpenComponent<MudButton>(94);
            __builder4.AddComponentParameter(95, "Color", Color.Secondary);
            __builder4.AddComponentParameter(96, "Variant", Variant.Outlined);
            __builder4.AddComponentParameter(97, "Style", "margin-top:6px;");
            // Asks for confirmation before the selected folder is deleted.
            __builder4.AddComponentParameter(98, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteFolder())
            );
            __builder4.AddAttribute(99, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(100, "Delete folder");
            }
            ));
            __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        __builder3.AddMarkupContent(101, "\r\n            ");
        __builder3.OpenComponent<MudItem>(102);
        __builder3.AddComponentParameter(103, "xs", 12);
        __builder3.AddComponentParameter(104, "md", 3);
        __builder3.AddAttribute(105, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            __builder4.OpenComponent<MudButton>(106);
            __builder4.AddComponentParameter(107, "Color", Color.Secondary);
            __builder4.AddComponentParameter(108, "Variant", Variant.Outlined);
            __builder4.AddComponentParameter(109, "Style", "margin-top:6px;");
            // Sends a MakeTopLevel update for the selected folder.
            __builder4.AddComponentParameter(110, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetAsTopLevelFolder())
            );
            __builder4.AddAttribute(111, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(112, "Make Top Level");
            }
            ));
            __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        }
        // The tree and its menu render only when the last fetch returned at least one folder;
        // before the first fetch or with an empty list nothing is shown.
        if (AvailableUserManagedFolders != null && AvailableUserManagedFolders.Count > 0)
        {__builder3.OpenComponent<MudItem>(113);
        __builder3.AddComponentParameter(114, "xs", 12);
        // Extra top margin separates the tree from the button row.
        __builder3.AddComponentParameter(115, "Class", "pa-4 mt-3");
        __builder3.AddAttribute(116, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
        // The menu opens on right-click at the cursor position over its activator, which is the
        // tree itself.
        __builder4.OpenComponent<MudMenu>(117);
        __builder4.AddComponentParameter(118, "PositionAtCursor", true);
        __builder4.AddComponentParameter(119, "ActivationEvent", MouseEvent.RightClick);
        __builder4.AddAttribute(120, "ActivatorContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
        __builder5.OpenComponent<MudTreeView<UserManagedFolderData>>(121);
        // Only the top-level set is passed here; deeper levels are supplied by the item template.
        __builder5.AddComponentParameter(122, "Items", UserManagedFoldersList.ToTreeItems());
        __builder5.AddComponentParameter(123, "Hover", true);
        // Two-way binding: a click in the tree assigns SelectedFolder, which re-renders the page
        // and shows the selection buttons.
        __builder5.AddComponentParameter(124, "SelectedValue", SelectedFolder);
        __builder5.AddComponentParameter(125, "SelectedValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedFolder = __value, SelectedFolder)));
        // Renders each folder node: item.Value is the folder, and its SubFolders become the child
        // items, so the template recurses down the whole tree with every node expanded.
        __builder5.AddAttribute(126, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<TreeItemData<DordaNix.Library.Api.Responses.UserManagedFolderData>>)((item) => (__builder6) => {
            var context = item.Value!;
            __builder6.OpenComponent<MudTreeViewItem<UserManagedFolderData>>(127);
            __builder6.AddComponentParameter(128, "Text", context.Title);
            __builder6.AddComponentParameter(129, "Items", GetUserManagedSubFolders(context).ToTreeItems());
            __builder6.AddComponentParameter(130, "Value", context);
            __builder6.AddComponentParameter(131, "Expanded", true);
            // Marks the node as a drag source for the browser's drag and drop.
            __builder6.AddAttribute(132, "draggable", "true");
            // Drag start records this folder as the source, unless a drag is already active.
            __builder6.AddAttribute(133, "ondragstart", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Action<global::Microsoft.AspNetCore.Components.Web.DragEventArgs>((args) => HandleDragStart(args, context))));
            // Drag end clears the recorded source whether or not a drop happened.
            __builder6.AddAttribute(134, "ondragend", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Action<global::Microsoft.AspNetCore.Components.Web.DragEventArgs>((args) => HandleDragEnd(args))));
            // A plain script handler cancels the default dragover behaviour; browsers fire drop
            // only on elements that do this, so without it no folder could be a drop target.
            __builder6.AddAttribute(135, "ondragover", "event.preventDefault();");
            // Dropping onto this node makes it the new parent of the dragged folder through
            // HandleDropAsync.
            __builder6.AddAttribute(136, "ondrop", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<global::Microsoft.AspNetCore.Components.Web.DragEventArgs, Task>((args) => HandleDropAsync(args, context))));
            __builder6.CloseComponent();
        }
        ));
        // Stores the rendered tree instance in folderTree each time the reference is captured.
        __builder5.AddComponentReferenceCapture(137, (__value) => {
        folderTree = (MudBlazor.MudTreeView<DordaNix.Library.Api.Responses.UserManagedFolderData>)__value;
    }
);
        __builder5.CloseComponent();
        }
        ));
        // Menu items use SelectedFolder, not the node under the cursor, so the folder must be
        // selected with a left-click first.
        __builder4.AddAttribute(138, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
            __builder5.OpenComponent<MudMenuItem>(139);
            // With nothing selected, SaveFolder shows "Please Select a folder" and stops.
            __builder5.AddComponentParameter(140, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SaveFolder(global::SharedUserInterface.Pages.ManageFolders.FolderAction.ADDSUBFOLDER))
            );
            __builder5.AddAttribute(141, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                __builder6.AddContent(142, "Add a sub folder");
            }
            ));
            __builder5.CloseComponent();
            __builder5.AddMarkupContent(143, "\r\n                        ");
            __builder5.OpenComponent<MudMenuItem>(144);
            __builder5.AddComponentParameter(145, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SaveFolder(global::SharedUserInterface.Pages.ManageFolders.FolderAction.RENAME))
            );
            __builder5.AddAttribute(146, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                __builder6.AddContent(147, "Rename folder");
            }
            ));
            __builder5.CloseComponent();
            __builder5.AddMarkupContent(148, "\r\n                        ");
            __builder5.OpenComponent<MudMenuItem>(149);
            // DeleteFolder returns silently when nothing is selected.
            __builder5.AddComponentParameter(150, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteFolder())
            );
            __builder5.AddAttribute(151, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                __builder6.AddContent(152, "Delete folder");
            }
            ));
            __builder5.CloseComponent();
            __builder5.AddMarkupContent(153, "\r\n                        ");
            __builder5.OpenComponent<MudMenuItem>(154);
            // SetAsTopLevelFolder also returns silently without a selection.
            __builder5.AddComponentParameter(155, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetAsTopLevelFolder())
            );
            __builder5.AddAttribute(156, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                __builder6.AddContent(157, "Make Top Level");
            }
            ));
            __builder5.CloseComponent();
        }
        ));
        __builder4.CloseComponent();
        }
        ));
        __builder3.CloseComponent();
        }
        }
        ));
        __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }
}
