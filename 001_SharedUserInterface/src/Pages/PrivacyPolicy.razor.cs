/*
 * Renders a static privacy policy page as a MudBlazor grid built from a fixed, ordered table of
 * heading and body sections. BuildRenderTree opens one MudGrid and hands it RenderSections as
 * child content. RenderSections walks the Sections array and wraps each entry in a full-width
 * MudItem holding a MudText styled by that entry's Typo. Each entry's content is a RenderFragment
 * made by Text, which encodes its string, or by Markup, which inserts raw HTML. The array is
 * static and readonly, so every instance of the page shares it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Pages;

[Route("/PrivacyPolicy")]
public class PrivacyPolicy : ComponentBase
{
    /// <summary>
    /// Grid layout classes: the grid spans all 12 columns on small screens, narrows to 8 at md and
    /// 6 at lg, and mx-auto centres it.
    /// </summary>
    private const string GridClass = "col-12 px-0 px-lg-3 px-md-3 col-lg-6 col-md-8 mx-auto bg-f py-6 my-4";
    /// <summary>
    /// Whitespace markup emitted only between consecutive items because of the index &gt; 0 check,
    /// so 4 sections would get 3 separators.
    /// </summary>
    private const string SectionSeparator = "\r\n\t";

    /// <summary>
    /// Array order is page order, and Typo chooses heading level or body style. Markup entries
    /// carry HTML tags and render unescaped, so any edit to them must stay well-formed markup. Text
    /// entries are encoded.
    /// </summary>
    private static readonly (Typo Typo, RenderFragment Content)[] Sections =
    {
        (Typo.h3, Text("Privacy Policy")),
        (Typo.h4, Text("Privacy Statement")),
        (Typo.body1, Markup(
            "The terms \"we\", \"us\" and \"our\" in this document are used to \r\n\t\t\t" +
            "refer to Bluefield Apps Inc. We are the publisher of DordaNix.")),
        (Typo.h4, Text("Privacy - Our Priority:")),
        (Typo.body1, Markup(
            "\r\n\t\t\tWe are committed to protecting our customer's personal information. \r\n\t\t\t" +
            "In the course of providing our services, we need to collect and maintain certain \r\n\t\t\t" +
            "nonpublic personal information. This Privacy Statement answers some questions about \r\n\t\t\t" +
            "what nonpublic personal information we collect, what we do with it, and how we \r\n\t\t\t" +
            "protect it.\r\n\t\t\t<p></p>\r\n\t\t\t" +
            "<p>\r\n\t\t\tWe do not disclose any nonpublic personal information about our customers or \r\n\t\t\t" +
            "former customers to any nonaffiliated third parties, except as described below.\r\n\t\t\t</p>")),
        (Typo.h4, Text("Type of information we collect:")),
        (Typo.body1, Markup(
            "\r\n\t\t\tDuring registration and during the course of your usage of our website and the DordaNix application, " +
            "we collect the following types of information:\r\n\t\t\t" +
            "<p><ul><li>Your name, </li>\r\n\t\t\t\t\t<li>Your email address </li>\r\n\t\t\t\t\t" +
            "<li>Your phone number</li>\r\n\t\t\t\t\t" +
            "<li>We may also put a small logo with a link on your listings</li></ul></p>")),
        (Typo.h4, Text("Information we disclose and to whom:")),
        (Typo.body1, Markup(
            "\r\n\t\t\tWe may disclose nonpublic personal information we collect, primarily to make available \r\n\t\t\t" +
            "to you the products and services that we and our business partners provide. We do \r\n\t\t\t" +
            "not disclose nonpublic personal information about former customers to anyone, \r\n\t\t\t" +
            "except as permitted by law or to cooperate with regulators or law enforcement authorities.\r\n\t\t\t" +
            "<p>\r\n\t\t\t\tWe may disclose nonpublic personal information among our affiliated companies \r\n\t\t\t\t" +
            "and to other services providers with which we have joint marketing agreements \r\n\t\t\t\t" +
            "or that offer services with us or on our behalf. By sharing this information, \r\n\t\t\t\t" +
            "we can provide you with a broader range of services, improve your experience \r\n\t\t\t\t" +
            "with us, and better serve your interests.\r\n            </p>\r\n\t\t\t" +
            "<p>\r\n\t\t\t\tWe may also disclose information that we collect from you such as your name \r\n\t\t\t\t" +
            "and email address to nonaffiliated third parties that perform services, \r\n\t\t\t\t" +
            "such as marketing or market research, on our behalf.\r\n            </p>\r\n\t\t\t" +
            "<p>\r\n\t\t\t\tWe require that all entities with which we share your nonpublic personal \r\n\t\t\t\t" +
            "information, including companies that process or service transactions for us, \r\n\t\t\t\t" +
            "agree to keep your information confidential. We also prohibit them from using \r\n\t\t\t\t" +
            "or disclosing your information except for the limited purpose and to the persons \r\n\t\t\t\t" +
            "for whom disclosure was intended, or as otherwise permitted by law.\r\n            </p>\r\n\t\t\t" +
            "<p><strong>\r\n\t\t\t\t\tWe will not sell your personal information to third-party marketers \r\n\t\t\t\t\t" +
            "or any other entity for any purpose without your consent.\r\n                </strong></p>\r\n\t\t\t" +
            "<p>\r\n\t\t\t\tWe disclose nonpublic personal information to nonaffiliated third parties, \r\n\t\t\t\t" +
            "as permitted or required by law.\r\n            </p>")),
        (Typo.h4, Markup("\r\n\t\t\tProtection and security of information:\r\n        ")),
        (Typo.body1, Markup(
            "\r\n\t\t\tOur web site uses SSL (Secure Sockets Layer) encryption technology to protect \r\n\t\t\t" +
            "the information transmitted over internet involving all financial transactions.\r\n        ")),
        (Typo.body1, Markup(
            "<hr>\r\n\t\t\t" +
            "<i>This document was last updated on: Aug 29, 2021</i>")),
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 3 are fixed constants because Blazor's diffing matches frames by
        // sequence number at each source position.
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 1);
        builder.AddComponentParameter(2, "Class", GridClass);
        // The method group is converted to a RenderFragment delegate, so MudGrid invokes it when
        // it renders its own child content.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderSections);
        builder.CloseComponent();
    }

    private static void RenderSections(RenderTreeBuilder builder)
    {
        // A plain index loop is used so the first entry can be recognised and skipped for the
        // separator.
        for (var index = 0; index < Sections.Length; index++)
        {
            if (index > 0)
            {
                // Sequence 0 is reused on every pass, since one source position keeps one sequence
                // number even inside a loop.
                builder.AddMarkupContent(0, SectionSeparator);
            }

            // Copied to a variable declared inside the loop so each lambda captures its own
            // section. A lambda that captured the shared for-loop index would run later with index
            // equal to Sections.Length and go out of range.
            var section = Sections[index];
            builder.OpenComponent<MudItem>(1);
            // Only xs is set, so each item fills the whole row at every breakpoint.
            builder.AddComponentParameter(2, "xs", 12);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                // Numbering starts again at 0 because this lambda writes into the item's own
                // child-content fragment.
                itemBuilder.OpenComponent<MudText>(0);
                itemBuilder.AddComponentParameter(1, "Typo", section.Typo);
                itemBuilder.AddAttribute(2, "ChildContent", section.Content);
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// AddContent treats the string as text, so any angle brackets would show literally rather than
    /// become tags.
    /// </summary>
    private static RenderFragment Text(string text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// AddMarkupContent inserts the string as HTML without encoding, which is why the sections with
    /// lists, paragraphs and bold text use this helper.
    /// </summary>
    private static RenderFragment Markup(string markup) => builder => builder.AddMarkupContent(0, markup);
}
