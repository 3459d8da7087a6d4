/*
 * Collects the sticky-note bubble's fixed values: default and minimum sizes, nine-grid margins and
 * gutters, button and audio-panel spacing, font settings, element, style and tooltip identifiers,
 * schema prefixes with their namespaces, XML element and attribute names, context menu definitions
 * and clipboard format names. Every member is const or static readonly, so none can be reassigned
 * at run time. StickyNoteBubble takes its default inactive opacity from c_inactiveOpacity and
 * tells copy clicks from paste clicks by ro_miIDs, and StickyNoteBubbleContentArea offsets its
 * image and text box by c_ltrPaddingOfContentArea.
 */
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace MS.Internal.Annotations.Component
{
    #region Constants
    /// <summary>
    /// Both attributes only silence two code-analysis rules, class coupling and complexity, for
    /// this class; they change nothing at run time.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling",
        Justification="Will remove dependency in v 3.5")]
    [SuppressMessage("Microsoft.Maintainability",
        "CA1502:AvoidExcessiveComplexity",
        Justification="Will remove dependency in v 3.5")]
    internal class SNBConstants
    {
        // UI constants
        internal const uint c_defaultBgColor = 0xFFFBF7C8;  // __AALLRRGGBB
        /// <summary>
        /// A default bubble is 306 by 231, and the minimum width of 190 sits 116 below the default
        /// width.
        /// </summary>
        internal const uint c_defaultBubbleWidth = 306;
        internal const uint c_defaultBubbleHeight = 231;
        internal const uint c_minimumBubbleWidth = 190;

        // margin & gutter constants for NineGrid rendering
        internal const int c_ninegridTopMargin = 43;
        /// <summary>
        /// Nine-grid rendering keeps the corner cells at these fixed sizes and stretches the
        /// middle, so at the default size the middle cell is 306 - 45 - 17 = 244 wide and 231 - 43
        /// - 17 = 171 tall.
        /// </summary>
        internal const int c_ninegridBottomMargin = 17;
        internal const int c_ninegridLeftMargin = 45;
        internal const int c_ninegridRightMargin = 17;
        internal const int c_ninegridGutterLeftRight = 5;  // 5 pix each side of scrollbar
        internal const int c_ninegridGutterTopBottom = 1;  // 1 pix at top/bottom
        internal const uint c_defaultMarginOfButtons = 2;
        internal const uint c_trMarginOfCloseButton = 5;
        internal const int c_lrMarginOfToobarButton = 3;
        internal const int c_tlrPaddingOfScrollViewer = 2;
        /// <summary>
        /// StickyNoteBubbleContentArea.ArrangeCore places the image at (12, 12) and the text box 12
        /// in from the left, but its measure and arrange code use a literal 24, twice this value,
        /// around the image and text box, so changing this constant alone leaves that 24 as it is.
        /// </summary>
        internal const int c_ltrPaddingOfContentArea = 12;

        //Sound Panel constanst
        internal const int c_audiopanelLRPadding = 8;
        internal const int c_audiopanelTBPadding = 5;
        internal const int c_audioSliderLMargin = 10;
        internal const int c_audioBigButtonTMargin = 1;
        internal const int c_audioBigButtonLMargin = 2;      // from the left
        internal const int c_audioSmallButtonTMargin = 5;
        internal const int c_audioSmallButtonLMargin = 2;
        internal const int c_widhtAudioInfo = 30;

        // Opacity when the mouse is not over the Sticky.
        internal const double c_inactiveOpacity = 0.65f;
        // font constants
        internal const int    c_fontSizeOfMenuHeader = 10;
        internal const float  c_fontOpacityOfMenuHeader = -2.6256913E-20f;
        internal const float  c_fontOpacityOfTimeStamp = 0.11717728f;
        /// <summary>
        /// The time stamp font size is 8, two below the menu header's 10.
        /// </summary>
        internal const int    c_fontSizeOfTimeStamp = 8;
        internal const string c_fontFamilyOfTimeStamp = "Tahoma";
        internal const FontStyle  c_fontStyleOfTimeStamp = FontStyle.Normal;
        internal const FontWeight c_fontWeightOfTimeStamp = FontWeight.Normal;
        internal const FontStretch c_fontStretchOfTimeStamp = FontStretch.Normal;

        // Element identifiers
        internal const string c_idHyperLink    = "BubbleURLLink";
        internal const string c_idToolsMenu    = "BubbleMenu";
        internal const string c_idInkCanvas    = "BubbleInkCanvas";
        internal const string c_idAudioThumb   = "BubbleAudioThumb";

        // Style identifiers
        internal const string c_styleidDefaultContentArea = "DefaultBubbleScrollViewer";

        // Menu Item caption
        internal const string c_menuName       = ">";

        // Schema prefixes and namespaces
        internal const string c_schemaPrefix = "sb";
        /// <summary>
        /// Each prefix is paired with the namespace URI on the line after it; in XML the prefix is
        /// only a label, and elements are matched by the URI.
        /// </summary>
        internal const string c_schemaNamespaceUri = "http://schemas.microsoft.com/stickynotebubble";
        internal const string c_mediaPrefix = "media";
        internal const string c_mediaNamespaceUri = "http://schemas.microsoft.com/media";

        // Element and attribute names
        internal const string c_metaDataElementName = "MetaData";
        /// <summary>
        /// XML names are case-sensitive, so the lower-case binary is distinct from Binary and every
        /// name here must be spelled exactly as the XML uses it.
        /// </summary>
        internal const string c_majorVerAttributeName = "MajorVer";
        internal const string c_minorVerAttributeName = "MinorVer";
        internal const string c_createTimeElementName = "CreateTime";
        internal const string c_positionElementName = "Position";
        internal const string c_leftElementName = "Left";
        internal const string c_topElementName = "Top";
        internal const string c_sizeElementName = "Size";
        internal const string c_widthElementName = "Width";
        internal const string c_heightElementName = "Height";
        internal const string c_iconedElementName = "Iconized";
        internal const string c_thumbnailElementName = "Thumbnail";
        internal const string c_colorElementName = "Color";
        internal const string c_captionElementName = "Caption";
        internal const string c_annotationElementName = "Annotation";
        internal const string c_binaryElementName = "binary";
        internal const string c_dataElementName = "Data";
        internal const string c_textElementName = "Text";
        internal const string c_xamlElementName = "RichTextBoxXAML";
        internal const string c_inkElementName = "Ink";
        internal const string c_audioElementName = "Audio";
        internal const string c_snippetElementName = "Snippet";
        internal const string c_imageElementName = "Image";
        internal const string c_contextElementName = "Context";
        internal const string c_contextUriElementName = "ContextUri";

        // Tooltip identifiers
        internal const string c_idTTDetach = "TTDetachButton";
        internal const string c_idTTClear = "TTClearButton";
        internal const string c_idTTToggleAudio = "TTToggleAudioButton";
        internal const string c_idTTToggleInk = "TTToggleInput_Ink";
        internal const string c_idTTToggleText = "TTToggleInput_Text";
        internal const string c_idTTRecord = "TTRecordButton";
        internal const string c_idTTPlay = "TTPlayButton";
        internal const string c_idTTStop = "TTStopButton";
        internal const string c_idTTPause = "TTPauseButton";
        internal const string c_idTTClose = "TTCloseButton";

        // colors
        internal static readonly Brush c_menuHeaderForeground = Brushes.Black;

        // This defines various context menu options, and the order in which we display
        // them in the menu.
        internal static readonly string[]       ro_miIDs = new string[]    // IDs for menu items
                                                        {
                                                            "BubbleCopy",
                                                            "BubblePaste",
                                                        };

        /// <summary>
        /// Each row pairs a caption with a bool flag, and there are as many rows as ro_miIDs has
        /// entries, two; StickyNoteBubble.OnClick treats ro_miIDs[0] as copy and ro_miIDs[1] as
        /// paste, so reordering those entries swaps the two actions.
        /// </summary>
        internal static readonly object[,] ro_miMenuDef = new object[,]
                                                        {
                                                            {"Copy",                   true},
                                                            {"Paste",                  true},
                                                        };

        // CAF Data format name which is the base64-string of the XML graph for the 
        // selected set.
        internal static readonly string ro_CAFDataFormatName = "CAF Annotation Format";

        // Data object that contains the drop handler for the annotation object selected.
        internal static readonly string         ro_DropHandlerFormatName = "DropHandlerCLSID";
    }
    #endregion Constants
}
