/*
 * Holds compile-time string constants for HTML signature markup: an image file name, a
 * version-comment format, a plain-text signature, three variants of a full centred banner, and
 * start and end fragments of other signature blocks. Every value is a const, so its text is copied
 * into each assembly that compiles against it, and a change reaches that assembly only when it is
 * rebuilt.
 */
namespace DordaNix.Library.Types
{
    public class SharedUIConstants
    {
        #region Powered By Images
        /// <summary>
        /// This name matches the last path segment of the img src in all three banner constants
        /// below.
        /// </summary>
        public const string POWERED_BY_DORDANIX_IMAGE_NAME = "PoweredByDordaNix.png";
        #endregion

        /// <summary>
        /// Format string for an HTML comment; the {0} placeholder takes the version, so a value of
        /// "5.2" yields "&lt;!-- DordaNix Version: 5.2 --&gt;".
        /// </summary>
        public const string INSERT_DORDANIX_VERSION = "<!-- DordaNix Version: {0} -->";

        public const string POWERED_BY_DORDANIX_SIGNATURE = "Powered by DordaNix";

        /// <summary>
        /// This differs from the next constant only in using https for both the link and the image.
        /// </summary>
        public const string POWERED_BY_DORDANIXNEW2 = "<CENTER><a href='https://www.dordanix.example' title='DordaNix - Best alternative to Turbo Lister' target='_blank'><img style='max-width:100%;' src='https://dordanix.example/images/PoweredByDordaNix.png' border='0' align='absbottom' alt='Powered by DordaNix' longdesc='DordaNix - The Ultimate eBay Listing Tool'/><br/>DordaNix - The Ultimate eBay Listing Tool</a></CENTER>";

        public const string POWERED_BY_DORDANIXNEW = "<CENTER><a href='http://www.dordanix.example' title='DordaNix - Best alternative to Turbo Lister' target='_blank'><img style='max-width:100%;' src='http://dordanix.example/images/PoweredByDordaNix.png' border='0' align='absbottom' alt='Powered by DordaNix' longdesc='DordaNix - The Ultimate eBay Listing Tool'/><br/>DordaNix - The Ultimate eBay Listing Tool</a></CENTER>";

        /// <summary>
        /// Unlike the two newer banners, this has no max-width:100% style, so its image is not
        /// shrunk to fit a narrow container, and its link title differs.
        /// </summary>
        public const string POWERED_BY_DORDANIXOLD = "<CENTER><a href='http://www.dordanix.example' title='DordaNix - Home Page' target='_blank'><img src='http://dordanix.example/images/PoweredByDordaNix.png' border='0' align='absbottom' alt='Powered by DordaNix' longdesc='DordaNix - The Ultimate eBay Listing Tool'/><br/>DordaNix - The Ultimate eBay Listing Tool</a></CENTER>";

        /// <summary>
        /// The markup ends inside an open anchor, so text placed between this and the END constant
        /// becomes the link text, and END then closes the anchor, font and center tags.
        /// </summary>
        public const string POWERED_BY_BLACKTHORNE_START = "<br/><br/><center><small> <a href=\"http://pages.ebay.com/blackthorne/\" target=\"_blank\"><img align=absbottom border=0 src=\"http://www.blackthornesw.com/bthome/BlackthorneB2Shade_GB.bmp\"</img></a></small></center><br/><center><font face=Arial,Helvetica size=2>Powered by <a href=\"http://pages.ebay.com/blackthorne/\" target=\"_blank\">";

        public const string POWERED_BY_BLACKTHORNE_START1 = "<br/><br/><center><small> <a href=\"http://pages.ebay.com/blackthorne/\" target=\"_blank\"><img align=absbottom border=0 src=\"http://www.blackthornesw.com/bthome/BlackthorneB2Shade_GB.bmp\"</img></a></small></center><br/><center><font face=Arial,Helvetica size=2>Powered by <a href=\"http://pages.ebay.com/blackthorne/\" target=\"_blank\">";

        public const string POWERED_BY_BLACKTHORNE_END = "</a></font></center>";

        /// <summary>
        /// The markup stops partway through the src attribute value, with no closing quote, so it
        /// can only be matched as a prefix, not as a whole tag.
        /// </summary>
        public const string POWERED_BY_TURBOLISTER_START = "<CENTER><IMG SRC=\"http://pics.ebay.com/aw/pics/sell/templates/images/k2/tagline.gif";

        public const string POWERED_BY_TURBOLISTER_END = "</FONT></CENTER>";

        public const string POWERED_BY_TURBOLISTER_START1 = "<IMG SRC='http://pics.ebay.com/aw/pics/sell/templates/images/k2/tagline.gif'";

        public const string POWERED_BY_TURBOLISTER_END1 = "</FONT>";



        /// <summary>
        /// This opening anchor has no closing '&gt;', so it too works only as a prefix, and END
        /// holds the anchor's trailing text and closing tag.
        /// </summary>
        public const string POWERED_BY_SIXBIT_START = "<a href=\"http://www.sixbitsoftware.com\"";
        public const string POWERED_BY_SIXBIT_END = "eCommerce Solution</a>";

        /// <summary>
        /// This pair brackets an HTML comment whose text starts with a version label.
        /// </summary>
        public const string POWERED_BY_SIXBIT_START1 = "<!-- Version: SixBit";
        public const string POWERED_BY_SIXBIT_END1 = "-->";

    }
}
