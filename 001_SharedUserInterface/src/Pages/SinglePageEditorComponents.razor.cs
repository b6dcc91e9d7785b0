/*
 * Page at /SinglePageEditorComponents that adds nothing to BasePage except passing true to its
 * constructor.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;

[Route("/SinglePageEditorComponents")]
public partial class SinglePageEditorComponents:BasePage
{
    public SinglePageEditorComponents() : base(true)
    {
    }
}
