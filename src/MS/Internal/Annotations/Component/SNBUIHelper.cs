/*
 * Builds the default visual template for a sticky note bubble, finds the tagged parts inside
 * whatever template the bubble uses, and drives their state for the owning StickyNoteBubble. Parts
 * are located by walking the visual tree for a StickyNoteBubble.PartProperty value or an exact
 * element type, and each part property caches its search result after the first read. The
 * constructor runs IdentifyStyles, which gives every found part whose Style is null a color-mapped
 * default style and records that in the _isDefault flags; ApplyColor later recolors only those
 * flagged parts. The other instance methods switch between expanded and icon states, ink and text
 * input, read-only and active opacity, and render the content area into a thumbnail image.
 */
using System; 
using System.Security; 
using System.Security.Permissions;
using System.Windows;
using System.Windows.Annotations.Component; 
using System.Windows.Controls; 
using System.Windows.Controls.Primitives; 
using System.Windows.Ink; 
using System.Windows.Input;
using System.Windows.Media;
using MS.Internal; 
using MS.Internal.Annotations; 

namespace MS.Internal.Annotations.Component
{
    /// <summary> SNBUIHelper's class
    ///     This helper is used when the StickNoteBubble decide to change its style from default style to 
    ///     custom style. We use SNBUIHelper to re-generate the visual tree according to the bubble's state
    ///     and new style.
    /// </summary>
    internal class SNBUIHelper
    {
        /// <summary>
        /// Predicate WalkTree applies to each FrameworkElement it visits; args carries the search
        /// key exactly as packed by the FindStyleControls overloads, so the callback and the
        /// packing code must agree on the order of the array entries.
        /// </summary>
        private delegate bool CompareElementCallback(FrameworkElement element, Object[] args);
        /// <summary>
        /// The bubble whose visual tree every lookup searches and whose Opacity, Width, Height,
        /// Canvas position and focus the state methods change; it is set once in the constructor
        /// and never replaced.
        /// </summary>
        private readonly StickyNoteBubble _bubbleroot;

        #region Constructors

        /// <summary>
        /// Every part lookup made here is cached, null results included, and nothing in this class
        /// clears those caches, so parts that are not yet in the bubble's visual tree when the
        /// helper is built will not be found later by the same helper.
        /// </summary>
        internal SNBUIHelper(StickyNoteBubble root)
        {
            _bubbleroot = root;
            // ToolbarButtons keeps its own three lazy lookups for the Clear, ToggleAudioUI and
            // ToggleInput buttons, separate from the cache fields declared further down.
            _toolbuttons = new ToolbarButtons(root);

            // Runs before any tab index is assigned; it styles unstyled parts in the default color
            // and sets the flags that ApplyColor checks, and it fills several part caches as a
            // side effect.
            IdentifyStyles();

            // Initialize tab order
            int tabIndex = 0;
 
            // Set tab navigation to be contained (to simulate a toolbar control)
            _bubbleroot.SetValue(KeyboardNavigation.TabNavigationProperty, KeyNavigationMode.Contained);

            // Tab indices are handed out in a fixed order and tabIndex only advances for parts
            // that exist, so the numbers stay contiguous. With every part present the order is
            // text box 0, detach button 1, menu 2, clear 3, audio toggle 4, input toggle 5, close
            // 6; without a detach button the menu gets 1 and every later part moves down by one.
            if (TextControl != null)
                SetControlTabIndex(TextControl , tabIndex++);

            if (DetachButton != null)
                SetControlTabIndex(DetachButton as Control, tabIndex++);
 
            if (ToolsMenu != null) 
                SetControlTabIndex(ToolsMenu, tabIndex++);
 
            // The Clear and audio-toggle entries are also tested with 'is Control', so only
            // Control-derived parts get a tab index and a focus handler from these two checks.
            if (_toolbuttons[StickyNoteBubble.Part.Clear]!= null && _toolbuttons[StickyNoteBubble.Part.Clear] is Control)
                SetControlTabIndex(_toolbuttons[StickyNoteBubble.Part.Clear] as Control, tabIndex++);

            if (_toolbuttons[StickyNoteBubble.Part.ToggleAudioUI] != null && _toolbuttons[StickyNoteBubble.Part.ToggleAudioUI] is Control)
                SetControlTabIndex(_toolbuttons[StickyNoteBubble.Part.ToggleAudioUI] as Control, tabIndex++);

            if (_toolbuttons[StickyNoteBubble.Part.ToggleInput] != null)
                SetControlTabIndex(_toolbuttons[StickyNoteBubble.Part.ToggleInput] as Control, tabIndex++);

            if (CloseButton != null)
                SetControlTabIndex(CloseButton as Control, tabIndex++);
        }

        #endregion Constructors

        #region Internal Methods
        
        /// <summary>
        /// GetControlPart --
        ///     
        ///     If the Part property of a element is not set, the return value would be Part.Unknown
        /// 
        /// </summary>
        internal static StickyNoteBubble.Part GetControlPartValue(FrameworkElement e)
        {
            // Unknown is what a null element yields, and per the summary it is also what an
            // element without an assigned Part value reports.
            StickyNoteBubble.Part result = StickyNoteBubble.Part.Unknown;

            if (e != null)
            {
                // The Part value is read inside the using block opened on the element's Context,
                // and that block is disposed even if the read throws.
                using(e.Context.Access())
                {
                    result = (StickyNoteBubble.Part)e.GetValue(StickyNoteBubble.PartProperty);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the whole default template in code and returns it as a Style for
        /// StickyNoteBubble. The root DockPanel holds the expanded panel tagged Part.Normal and the
        /// icon thumb tagged Part.Icon, and ExpandBubble shows one while hiding the other. Parts
        /// given an explicit null Style here are the ones IdentifyStyles treats as unstyled and
        /// fills with color-mapped defaults, which is what lets ApplyColor recolor them later.
        /// </summary>
        internal static Style GetDefaultBubbleStyle()
        {
            // default color for sitcky note.
            Color baseColor = SNBInternalHelper.ColorFromUINT(SNBConstants.c_defaultBgColor);

            // Set color for button.
            SNBInternalHelper.MapImageColors(ro_imagedata_icon_button_hover, baseColor);
            SNBInternalHelper.MapImageColors(ro_imagedata_icon_button_down, baseColor);

            // Create a style for window chrome, note: don't change the name of the elements
            #region Normal Window Layout Definition
            FrameworkElementFactory normalPanel = new FrameworkElementFactory(typeof(DockPanel), "NormalDockPanel");
            // The expanded panel fills the whole bubble; NormalPanel, ExpandBubble and
            // GetBubbleThumbnail all reach it through its Part.Normal tag, not its name.
            normalPanel.SetValue(FrameworkElement.WidthProperty, new Length(100, UnitType.Percent));
            normalPanel.SetValue(FrameworkElement.HeightProperty, new Length(100, UnitType.Percent));
            normalPanel.SetValue(FrameworkElement.FocusableProperty, false);
            normalPanel.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.Normal);
            // A null Style marks this panel for IdentifyStyles, which then installs the nine-grid
            // background built by SetDefaultNormalPanelStyle.
            normalPanel.SetValue(FrameworkElement.StyleProperty, (Style)null);

            // The title strip is DefaultTitleBarHeight, 43 units, tall; GetBubbleThumbnail crops
            // the same 43 pixels off the background image and DefaultMinBubbleHeight counts them,
            // so a change here needs the same change in those places.
            FrameworkElementFactory topPanel = new FrameworkElementFactory(typeof(DockPanel), "TopDockPanel");
            topPanel.SetValue(DockPanel.DockProperty, Dock.Top);
            topPanel.SetValue(FrameworkElement.HeightProperty, new Length(DefaultTitleBarHeight)); 
            topPanel.SetValue(FrameworkElement.WidthProperty, new Length(100, UnitType.Percent));
            topPanel.SetValue(FrameworkElement.FocusableProperty, false);
            normalPanel.AppendChild(topPanel);

            // The bottom strip is as tall as the resize-corner image, the same height
            // DefaultMinBubbleHeight adds for the resize area.
            FrameworkElementFactory bottomPanel = new FrameworkElementFactory(typeof(DockPanel), "BottomDockPanel");
            bottomPanel.SetValue(DockPanel.DockProperty, Dock.Bottom);
            bottomPanel.SetValue(FrameworkElement.HeightProperty, (Length)ro_imagedata_resize.Height);
            bottomPanel.SetValue(FrameworkElement.WidthProperty, new Length(100, UnitType.Percent));
            bottomPanel.SetValue(FrameworkElement.FocusableProperty, false);
            normalPanel.AppendChild(bottomPanel);

            // The main area fills what the top and bottom strips leave; it holds the audio panel
            // docked on top and the content presenter in the remaining space.
            FrameworkElementFactory mainPanel = new FrameworkElementFactory(typeof(DockPanel), "MainDockPanel"); 
            mainPanel.SetValue(DockPanel.DockProperty, Dock.Fill); // Main content panel 
            mainPanel.SetValue(FrameworkElement.FocusableProperty, false);
            normalPanel.AppendChild(mainPanel);

            // Detach button tagged Part.Attach: its style keeps it collapsed with a 45-unit right
            // margin by default, and the trigger on StickyNoteBubble.AttachedProperty makes it
            // visible with a zero right margin when that property is true.
            FrameworkElementFactory detachbutton = new FrameworkElementFactory(typeof(Button)); 
            Style detachBtnStyle = new Style(typeof(Button));

            // The button's look is only a transparent Border whose thickness and brush are aliased
            // from the button, so the border OnIsFocusedChanged sets on the button is what shows
            // around it.
            FrameworkElementFactory detachbuttonsite = new FrameworkElementFactory(typeof(Border));
            detachbuttonsite.AliasProperty(Border.BorderThicknessProperty, Control.BorderThicknessProperty);
            detachbuttonsite.AliasProperty(Border.BorderBrushProperty, Control.BorderBrushProperty);
            detachbuttonsite.SetValue(Border.BackgroundProperty, new SolidColorBrush(Colors.Transparent));

            detachBtnStyle.SetValue(FrameworkElement.VisibilityProperty, Visibility.Collapsed);

            detachBtnStyle.SetValue(Button.ToolTipProperty, SNBInternalHelper.GetLocString(SNBConstants.c_idTTDetach));
            Thickness marginval = new Thickness();
            marginval.Right = new Length(45);
            detachBtnStyle.SetValue(FrameworkElement.MarginProperty, marginval);

            detachBtnStyle.VisualTree = detachbuttonsite;
            PropertyTrigger personalizedTrigger = new PropertyTrigger();
            personalizedTrigger.Property = StickyNoteBubble.AttachedProperty; 
            personalizedTrigger.Value = true;
            personalizedTrigger.SetValue(Button.VisibilityProperty, Visibility.Visible);
            marginval.Right = new Length(0);
            personalizedTrigger.SetValue(FrameworkElement.MarginProperty, marginval);

            detachBtnStyle.VisualTriggers.Add(personalizedTrigger);

            detachbutton.SetValue(FrameworkElement.StyleProperty, detachBtnStyle);
            detachbutton.SetValue(DockPanel.DockProperty, Dock.Left);
            // The button is 45 units wide, the same 45 units the collapsed style reserves as its
            // right margin.
            detachbutton.SetValue(FrameworkElement.WidthProperty, new Length(45));
            detachbutton.SetValue(FrameworkElement.HeightProperty, new Length(100, UnitType.Percent));
            detachbutton.SetValue(FrameworkElement.CursorProperty, Cursor.Hand);
            detachbutton.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.Attach);

            topPanel.AppendChild(detachbutton);


            // The toolbar is docked to the bottom of the title strip at DefaultToolBarHeight, the
            // hover-frame image height plus 4; the title thumb fills the part of the strip the
            // detach button, toolbar and close button leave.
            FrameworkElementFactory toolbar = new FrameworkElementFactory(typeof(DockPanel), "Toolbar");
            toolbar.SetValue(DockPanel.DockProperty, Dock.Bottom);
            toolbar.SetValue(FrameworkElement.HeightProperty, (Length)DefaultToolBarHeight);
            toolbar.SetValue(FrameworkElement.FocusableProperty, false);
            topPanel.AppendChild(toolbar);


            // ToolsMenu later finds this menu by exact type Menu, and ReplaceMenu can put a
            // different menu into the same position among its parent's children.
            FrameworkElementFactory toolsMenu = new FrameworkElementFactory(typeof(Menu)); 


            // The single top-level item gets its children from the SNBConstants tables;
            // ReplaceMenu gives a replacement menu's items the same font size and foreground as
            // this header.
            FrameworkElementFactory toolsMenuItem_tools = new FrameworkElementFactory(typeof(MenuItem));
            toolsMenuItem_tools.SetValue(MenuItem.HeaderProperty, SNBConstants.c_menuName);
            toolsMenuItem_tools.SetValue(Control.FontSizeProperty, new FontSize(SNBConstants.c_fontSizeOfMenuHeader, FontSizeType.Absolute));
            toolsMenuItem_tools.SetValue(Control.ForegroundProperty, SNBConstants.c_menuHeaderForeground);

            #region Setup Tools Menu Items

            // ro_miIDs and ro_miMenuDef are read with the same index ki, so their rows must line
            // up: row ki of ro_miMenuDef holds the header in column 0 and the enabled value in
            // column 1. An ID of "-" produces a separator, and its ro_miMenuDef row is not read at
            // all.
            FrameworkElementFactory[] menuItems = new FrameworkElementFactory[SNBConstants.ro_miIDs.Length];
            int ki = 0;
            for (ki = 0; ki < menuItems.Length; ki++)
            {
                menuItems[ki] = new FrameworkElementFactory(typeof(MenuItem));

                // Add a seperator
                if (SNBConstants.ro_miIDs[ki] == "-")
                {
                    menuItems[ki].SetValue(MenuItem.ModeProperty, MenuItemMode.Seperator);
                }
                else
                {
                    menuItems[ki].SetValue(MenuItem.IDProperty, SNBConstants.ro_miIDs[ki]);
                    menuItems[ki].SetValue(MenuItem.HeaderProperty, SNBConstants.ro_miMenuDef[ki, 0]);
                    menuItems[ki].SetValue(MenuItem.IsEnabledProperty, SNBConstants.ro_miMenuDef[ki, 1]);
                }
                toolsMenuItem_tools.AppendChild(menuItems[ki]);
            }
            #endregion Setup Tools Menu Items

            // ReplaceMenu applies the same transparent background and non-focusable setting to any
            // replacement menu, so the toolbar looks the same after a swap.
            toolsMenu.SetValue(Border.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            toolsMenu.SetValue(FrameworkElement.FocusableProperty, false);
            
            toolsMenu.AppendChild(toolsMenuItem_tools);
            toolbar.AppendChild(toolsMenu);

            // Toolbar spacing starts with every side at c_defaultMarginOfButtons, then left and
            // right are replaced by c_lrMarginOfToobarButton; the divider and all three toolbar
            // buttons below are given this value.
            Thickness buttonMargin = new Thickness(new Length(SNBConstants.c_defaultMarginOfButtons));
            buttonMargin.Left = new Length(SNBConstants.c_lrMarginOfToobarButton); buttonMargin.Right = new Length(SNBConstants.c_lrMarginOfToobarButton);
            FrameworkElementFactory toolbarDivider = new FrameworkElementFactory(typeof(Border)); 
            toolbarDivider.SetValue(Border.BackgroundProperty, new ImageBrush(ro_imagedata_toolbar_divider));
            toolbarDivider.SetValue(FrameworkElement.MarginProperty, buttonMargin);
            toolbarDivider.SetValue(FrameworkElement.WidthProperty, (Length)5);
            toolbarDivider.SetValue(FrameworkElement.HeightProperty, (Length)ro_imagedata_toolbar_divider.Height);
            toolbarDivider.SetValue(FrameworkElement.FocusableProperty, false);
            toolbar.AppendChild(toolbarDivider);


            #region Create Toolbar buttons
            // The three toolbar buttons are tagged Clear, ToggleAudioUI and ToggleInput and sized
            // to their normal-state images. Their null Style makes IdentifyStyles call
            // SetDefaultToolbarButtonStyle, and ToolbarButtons finds them through these tags.
            FrameworkElementFactory toolbarButtonClear = new FrameworkElementFactory(typeof(Button), "ClearButton"); 
            toolbarButtonClear.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.Clear);
            toolbarButtonClear.SetValue(FrameworkElement.WidthProperty, (Length)ro_imagedata_delete_btn.Width);
            toolbarButtonClear.SetValue(FrameworkElement.HeightProperty, (Length)ro_imagedata_delete_btn.Height);
            toolbarButtonClear.SetValue(FrameworkElement.MarginProperty, buttonMargin);
            toolbarButtonClear.SetValue(FrameworkElement.StyleProperty, (Style)null);
            toolbar.AppendChild(toolbarButtonClear);
            
            FrameworkElementFactory toolbarButtonToggleAudio = new FrameworkElementFactory(typeof(Button), "AudioButton"); 
            toolbarButtonToggleAudio.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.ToggleAudioUI);
            toolbarButtonToggleAudio.SetValue(FrameworkElement.WidthProperty, (Length)ro_imagedata_audio_btn.Width);
            toolbarButtonToggleAudio.SetValue(FrameworkElement.HeightProperty, (Length)ro_imagedata_audio_btn.Height);
            toolbarButtonToggleAudio.SetValue(FrameworkElement.MarginProperty, buttonMargin);
            toolbarButtonToggleAudio.SetValue(FrameworkElement.StyleProperty, (Style)null);
            toolbar.AppendChild(toolbarButtonToggleAudio); 
                        
            FrameworkElementFactory toolbarButtonToggleInput = new FrameworkElementFactory(typeof(Button), "PenInkButton"); 
            toolbarButtonToggleInput.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.ToggleInput);
            toolbarButtonToggleInput.SetValue(FrameworkElement.WidthProperty, (Length)ro_imagedata_penkb_btn.Width);
            toolbarButtonToggleInput.SetValue(FrameworkElement.HeightProperty, (Length)ro_imagedata_penkb_btn.Height);
            toolbarButtonToggleInput.SetValue(FrameworkElement.MarginProperty, buttonMargin);
            toolbarButtonToggleInput.SetValue(FrameworkElement.StyleProperty, (Style)null);
            toolbar.AppendChild(toolbarButtonToggleInput);
            #endregion Create Toolbar buttons

            // Close button tagged Part.Close, docked right in the title strip and sized to the
            // close image; its margin starts from c_defaultMarginOfButtons with top and right
            // replaced by c_trMarginOfCloseButton. It receives a fixed image style right here, so
            // ApplyColor never recolors it.
            FrameworkElementFactory closebuttonglue = new FrameworkElementFactory(typeof(Button));
            closebuttonglue.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.Close);
            buttonMargin = new Thickness(new Length(SNBConstants.c_defaultMarginOfButtons)); buttonMargin.Top = new Length(SNBConstants.c_trMarginOfCloseButton); buttonMargin.Right = new Length(SNBConstants.c_trMarginOfCloseButton);
            closebuttonglue.SetValue(FrameworkElement.MarginProperty, buttonMargin);
            closebuttonglue.SetValue(DockPanel.DockProperty, Dock.Right);
            closebuttonglue.SetValue(FrameworkElement.WidthProperty, (Length)ro_imagedata_close_button.Width);
            closebuttonglue.SetValue(FrameworkElement.HeightProperty, (Length)ro_imagedata_close_button.Height);
            
            Style closebtnstyle = new Style(typeof(Button));
            FrameworkElementFactory closebuttonlook = new FrameworkElementFactory(typeof(Border));
            closebuttonlook.AliasProperty(Border.BorderThicknessProperty, Control.BorderThicknessProperty);
            closebuttonlook.AliasProperty(Border.BorderBrushProperty, Control.BorderBrushProperty);
            closebuttonlook.SetValue(Border.BackgroundProperty, new ImageBrush(ro_imagedata_close_button));
            closebtnstyle.VisualTree = closebuttonlook;
            closebuttonglue.SetValue(FrameworkElement.StyleProperty, closebtnstyle);
            closebuttonglue.SetValue(Border.BorderThicknessProperty, new Thickness(new Length(0)));
            closebuttonglue.SetValue(Button.ToolTipProperty, SNBInternalHelper.GetLocString(SNBConstants.c_idTTClose));

            topPanel.AppendChild(closebuttonglue);


            // Title thumb filling the rest of the title strip; its style's visual tree is a
            // right-aligned Tahoma 8 Text, which TitleText finds by type after measuring the
            // thumb.
            FrameworkElementFactory titlethumb = new FrameworkElementFactory(typeof(Thumb)); 
            titlethumb.SetValue(DockPanel.DockProperty, Dock.Fill);

            Style thumbstyle = new Style(typeof(Thumb));
            FrameworkElementFactory titletextstyle = new FrameworkElementFactory(typeof(Text)); 
            titletextstyle.SetValue(Control.FontFamilyProperty, "Tahoma");
            titletextstyle.SetValue(Control.FontSizeProperty, new FontSize(8, FontSizeType.Absolute));
            titletextstyle.SetValue(Control.FontStyleProperty, FontStyles.Normal);
            titletextstyle.SetValue(Control.FontWeightProperty, FontWeights.Normal);
            titletextstyle.SetValue(Control.FontStretchProperty, FontStretches.Normal);
            titletextstyle.SetValue(Text.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            thumbstyle.VisualTree = titletextstyle;

            titlethumb.SetValue(FrameworkElement.FocusableProperty, false);
            titlethumb.SetValue(FrameworkElement.StyleProperty, thumbstyle);
            titlethumb.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.Title);
            topPanel.AppendChild(titlethumb);

            // Resize grip tagged Part.Resize, docked right in the bottom strip with the diagonal
            // resize cursor and the resize-corner image as its only look.
            FrameworkElementFactory resizethumb = new FrameworkElementFactory(typeof(Thumb), "ResizeThumb"); 
            resizethumb.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.Resize);
            resizethumb.SetValue(FrameworkElement.CursorProperty, Cursor.SizeNWSE);
            resizethumb.SetValue(DockPanel.DockProperty, Dock.Right);
            resizethumb.SetValue(FrameworkElement.WidthProperty, (Length)ro_imagedata_resize.Width);
            resizethumb.SetValue(FrameworkElement.HeightProperty, (Length)ro_imagedata_resize.Height);

            Style resizestyle = new Style(typeof(Thumb));
            FrameworkElementFactory resizelook = new FrameworkElementFactory(typeof(Border));
            resizelook.SetValue(Border.BackgroundProperty, new ImageBrush(ro_imagedata_resize));
            resizestyle.VisualTree = resizelook;

            resizethumb.SetValue(FrameworkElement.FocusableProperty, false);
            resizethumb.SetValue(FrameworkElement.StyleProperty, resizestyle);
            bottomPanel.AppendChild(resizethumb);

            // The hyperlink fills the rest of the bottom strip beside the resize grip; the
            // "_blank" target requests that the link open in a new window.
            FrameworkElementFactory urlHyperlink = new FrameworkElementFactory(typeof(HyperLink), "UrlHyperLink");
            urlHyperlink.SetValue(FrameworkElement.IDProperty, SNBConstants.c_idHyperLink);
            urlHyperlink.SetValue(DockPanel.DockProperty, Dock.Fill);
            urlHyperlink.SetValue(HyperLink.TargetProperty, "_blank");
            bottomPanel.AppendChild(urlHyperlink);


            #endregion Normal Window Layout Definition
            
            #region Audio Panel Layout Definition

            // Audio panel docked at the top of the main area; only its Part tag and null Style are
            // set here, and SetDefaultAudioPanelStyle later supplies its buttons, label and
            // slider.
            FrameworkElementFactory audioPanel = new FrameworkElementFactory(typeof(DockPanel)); 
            audioPanel.SetValue(DockPanel.DockProperty, Dock.Top); // Audio Panel 
            audioPanel.SetValue(FrameworkElement.StyleProperty, (Style)null);
            audioPanel.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.AudioPanel);
            mainPanel.AppendChild(audioPanel);

            //content
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter), "ContentSite");
            // The presenter's content, content style and content style selector are aliased from
            // the bubble's ContentControl properties, so the ContentStyle set on the root style
            // decides what this presenter builds.
            content.AliasProperty(ContentPresenter.ContentProperty, ContentControl.ContentProperty);
            content.AliasProperty(ContentPresenter.ContentStyleProperty, ContentControl.ContentStyleProperty);
            content.AliasProperty(ContentPresenter.ContentStyleSelectorProperty, ContentControl.ContentStyleSelectorProperty);

            Style dockcontentstyle = new Style(typeof(ContentPresenter));
            // The content style's tree starts with a ScrollViewer tagged Part.Content, which
            // ContentElement finds and TransformContent scales; its vertical scroller is set to
            // Auto, and its margin is c_tlrPaddingOfScrollViewer on left, top and right with zero
            // at the bottom.
            FrameworkElementFactory scrollviewer = new FrameworkElementFactory(typeof(ScrollViewer), SNBConstants.c_styleidDefaultContentArea);
            scrollviewer.SetValue(FrameworkElement.MarginProperty, new Thickness(new Length(SNBConstants.c_tlrPaddingOfScrollViewer), new Length(SNBConstants.c_tlrPaddingOfScrollViewer), new Length(SNBConstants.c_tlrPaddingOfScrollViewer), new Length(0)));
            scrollviewer.SetValue(DockPanel.DockProperty, Dock.Fill);
            scrollviewer.SetValue(ScrollViewer.ScrollerVisibilityYProperty, ScrollerVisibility.Auto);
            scrollviewer.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.Content);
            //-------scrollviewer Style----
            FrameworkElementFactory layoutbase = new FrameworkElementFactory(typeof(TransformDecorator));
            // TransformContent looks for this decorator as the content area's visual parent and
            // puts its ScaleTransform here, so the content area must stay its direct child.
            layoutbase.SetValue(TransformDecorator.AffectsLayoutProperty, false);
            FrameworkElementFactory styledcontent = new FrameworkElementFactory(typeof(StickyNoteBubbleContentArea));
            // The text box takes the style from GetDefaultBubbleTextBoxStyle and aliases the five
            // font properties from its templated parent instead of setting fonts of its own.
            FrameworkElementFactory textbox = new FrameworkElementFactory(typeof(TextBox));
            textbox.SetValue(FrameworkElement.StyleProperty, GetDefaultBubbleTextBoxStyle());
            textbox.SetValue(TextBox.WrapProperty, true);
            textbox.SetValue(TextBox.AcceptsReturnProperty, true);
            textbox.AliasProperty(Control.FontFamilyProperty);
            textbox.AliasProperty(Control.FontSizeProperty);
            textbox.AliasProperty(Control.FontStretchProperty);
            textbox.AliasProperty(Control.FontStyleProperty);
            textbox.AliasProperty(Control.FontWeightProperty);
            styledcontent.AppendChild(textbox);

            // The text box, Image and InkCanvas all sit inside the content area; TextControl,
            // ImageElement and InkCanvas find them by exact type, and SwitchToInkMode enables
            // either the text box or the ink canvas.
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            styledcontent.AppendChild(image);

            FrameworkElementFactory inkcanvas = new FrameworkElementFactory(typeof(InkCanvas));
            styledcontent.AppendChild(inkcanvas);

            layoutbase.AppendChild(styledcontent);
            scrollviewer.AppendChild(layoutbase);
            //-------scrollviewer Style----
            dockcontentstyle.VisualTree = scrollviewer;
            mainPanel.AppendChild(content);

            #endregion Audio Panel Layout Definition

            #region Panels for Iconized bubble

            // Icon thumb tagged Part.Icon and sized to the icon image; ExpandBubble shows it while
            // collapsed and copies its Width and Height onto the bubble.
            FrameworkElementFactory icon = new FrameworkElementFactory(typeof(Thumb), "IconThumb"); 
            icon.SetValue(FrameworkElement.WidthProperty, (Length)ro_imagedata_Icon.Width);
            icon.SetValue(FrameworkElement.HeightProperty, (Length)ro_imagedata_Icon.Height);

            icon.SetValue(FrameworkElement.StyleProperty, (Style)null);
            icon.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.Icon);

            // Template root: both the expanded panel and the icon thumb are its children, and only
            // their Visibility and IsEnabled values decide which one is shown.
            FrameworkElementFactory mainframe = new FrameworkElementFactory(typeof(DockPanel)); 

            mainframe.AppendChild(normalPanel);
            mainframe.AppendChild(icon);

            #endregion Panels for Iconized bubble

            #region Root StickyNote Style Definition

            // Root style with the default bubble size from SNBConstants, Tahoma 8 fonts and the
            // content style; when ExpandBubble clears the local Width and Height, the size set
            // here applies again.
            Style style = new Style(typeof(StickyNoteBubble));

            style.SetValue(FrameworkElement.WidthProperty, (Length)SNBConstants.c_defaultBubbleWidth);
            style.SetValue(FrameworkElement.HeightProperty, (Length)SNBConstants.c_defaultBubbleHeight);
            style.SetValue(Control.FontFamilyProperty, "Tahoma");
            style.SetValue(Control.FontSizeProperty, new FontSize(8, FontSizeType.Absolute));
            style.SetValue(Control.FontStyleProperty, FontStyles.Normal);
            style.SetValue(Control.FontWeightProperty, FontWeights.Normal);
            style.SetValue(Control.FontStretchProperty, FontStretches.Normal);
            // Ties the ScrollViewer content style to the bubble; through the alias on the
            // ContentPresenter it becomes the presenter's ContentStyle.
            style.SetValue(ContentControl.ContentStyleProperty, dockcontentstyle);     

            style.VisualTree = mainframe;
            
            #endregion Root StickyNote Style Definition

            return style;
        }

        /// <summary>
        /// Text box template: a Canvas holding one Text that is flagged as text box content, is
        /// focusable, and has minimum width and height of 100 percent of its container.
        /// </summary>
        internal static Style GetDefaultBubbleTextBoxStyle()
        {
            // Create a style for textbox on bubble.
            Style textboxStyle = new Style(typeof(TextBox));

            // Create visual tree of textbox on bubble.
            FrameworkElementFactory editingsite = new FrameworkElementFactory(typeof(Canvas));
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(Text));
            text.SetValue(Text.TextTrimmingProperty, TextTrimming.None); 
            TextBox.SetIsTextBoxContent(text, true);
            text.SetValue(FrameworkElement.FocusableProperty, true);
            //defalt size
            text.SetValue(FrameworkElement.MinWidthProperty, new Length(100, UnitType.Percent));
            text.SetValue(FrameworkElement.MinHeightProperty, new Length(100, UnitType.Percent));

            editingsite.AppendChild(text);

            textboxStyle.VisualTree = editingsite;

            return textboxStyle;
        }

        /// <summary>
        /// This function is used to find the represent style object used in current control according to 
        /// the given Part and Internal/External flag.
        /// </summary>
        internal static FrameworkElement FindStyleControls(UIElement root, int part, bool isInternal)
        {
            // args[0] carries the part number and args[1] the isInternal flag, the order
            // CompareElementByPart reads them in. Every caller in this class passes false; with
            // true, CompareElementByPart rejects every element and the result is null.
            Object[] args = new Object[2];
            args[0] = part;
            args[1] = isInternal;

            // Returns the first match of a depth-first, pre-order walk over root's descendants, or
            // null; root itself is never tested.
            return WalkTree(root, new CompareElementCallback(CompareElementByPart), args);
        }

        /// <summary>
        /// This function is used to find the represent style object used in current control according to 
        /// the given type.
        /// </summary>
        internal static FrameworkElement FindStyleControls(UIElement root, Type t)
        {
            Object[] args = new Object[1];
            args[0] = t;

            // Matching is on the exact runtime type, so an element whose class derives from t is
            // not returned.
            return WalkTree(root, new CompareElementCallback(CompareElementByType), args);
        }

        /// <summary>
        /// This function is used to create image content as a thumbnail for stickynotes in corkboard mode.
        /// </summary>
        internal ImageData GetBubbleThumbnail()
        {
            // Returns null when no content area can be found, without creating any image.
            ImageData result = null;

            if (ContentArea != null)
            {
                Size infinitSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
                // Measuring with infinite available size gives the content's natural size, so the
                // thumbnail covers all of the content rather than the part visible in the
                // viewport.
                Size finalsize = FrameworkElement.MeasureChildHelper(ContentArea, infinitSize, infinitSize);

                // The size is clamped up to the minimum bubble size: content measuring 80 by 60
                // with minimums of 150 by 95 yields a 150 by 95 thumbnail, while larger content
                // keeps its measured size.
                if (finalsize.Width < DefaultMinBubbleWidth)
                    finalsize.Width = DefaultMinBubbleWidth;

                if (finalsize.Height < DefaultMinBubbleHeight)
                    finalsize.Height = DefaultMinBubbleHeight;

                // The casts drop fractions, so a measured width of 150.7 gives a 150-pixel image.
                int width = (int)finalsize.Width;
                int height = (int)finalsize.Height;

                // Create the background image
                ImageData backgroundimage = null;
                
                if (NormalPanel != null)
                {
                    // Only a NineGridBrush background is used, the kind SetDefaultNormalPanelStyle
                    // installs; any other brush, or none, leaves backgroundimage null and
                    // CombineImages receives null for it.
                    NineGridBrush bkbrush = NormalPanel.GetValue(Border.BackgroundProperty) as NineGridBrush;
                
                    if (bkbrush != null)
                    {
                        // The source rectangle starts DefaultTitleBarHeight (43) pixels down and
                        // covers the rest of the image, leaving the title bar out; for a 200 by
                        // 150 source that is x 0, y 43, 200 by 107, scaled to width by height.
                        backgroundimage = new ImageData(bkbrush.ImageSource,
                                                        true, 
                                                        new IntegerRect(0, DefaultTitleBarHeight, bkbrush.ImageSource.PixelWidth, bkbrush.ImageSource.PixelHeight - DefaultTitleBarHeight), 
                                                        new ImageSizeOptions(true, width, height),
                                                        false);
                    }
                }

                // GenerateImageDataFromVisual returns null off the dispatcher thread or after any
                // exception, and CombineImages then receives null for the content image.
                ImageData contentimage = GenerateImageDataFromVisual(ContentArea, width, height);
                result = SNBInternalHelper.CombineImages(width, height, backgroundimage, contentimage);
            }

            return result;
        }

        internal void ApplyColor(Color color)
        {
            // Only parts that IdentifyStyles found without a style are restyled, each in the new
            // color; parts that came with their own style keep it whatever color is passed.
            if (_isDefaultNormalPanelStyle)
                SetDefaultNormalPanelStyle(color);

            if (_isDefaultIconStyle)
                SetDefaultIconStyle(color);

            if (_isDefaultClearButtonStyle)
                SetDefaultToolbarButtonStyle(StickyNoteBubble.Part.Clear, color);

            if (_isDefaultToggleAudioButtonStyle)
                SetDefaultToolbarButtonStyle(StickyNoteBubble.Part.ToggleAudioUI, color);

            if (_isDefaultToggleInputStyle)
                SetDefaultToolbarButtonStyle(StickyNoteBubble.Part.ToggleInput, color);

            if (_isDefaultAudioPanelStyle)
                SetDefaultAudioPanelStyle(color);
        }

        /// <summary>
        /// The new menu takes the old menu's index among its parent's visual children, so its place
        /// in the toolbar's docking order is kept. Nothing happens when either menu is null or the
        /// old menu has no visual parent.
        /// </summary>
        internal void ReplaceMenu(Menu newMenu)
        {
            Menu oldMenu = ToolsMenu;
            if (oldMenu != null && newMenu != null)
            {
                Visual parentMenu = ((IVisual)oldMenu).Parent;
                if (parentMenu != null)
                {
                    // The slot is set to null first and then to newMenu, so the old menu leaves
                    // the collection before the new one enters at the same index.
                    int index = ((IVisual)parentMenu).Children.IndexOf(oldMenu);

                    ((IVisual)parentMenu).Children[index] = null;
                    ((IVisual)parentMenu).Children[index] = newMenu;
                    // Each top-level item gets the header font size and foreground of the default
                    // template; the foreach casts every entry in Items to MenuItem, so Items must
                    // contain only MenuItem objects.
                    foreach(MenuItem item in newMenu.Items)
                    {
                        item.SetValue(Control.FontSizeProperty, new FontSize(SNBConstants.c_fontSizeOfMenuHeader, FontSizeType.Absolute));
                        item.SetValue(Control.ForegroundProperty, SNBConstants.c_menuHeaderForeground);
                    }
                    newMenu.SetValue(Border.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
                    newMenu.SetValue(FrameworkElement.FocusableProperty, false);

                    ((UIElement)parentMenu).InvalidateMeasure();
                    // Storing the new menu in the cache makes later ToolsMenu reads return it
                    // without another tree search.
                    _toolsmenu = newMenu;
                }
            }
        }
        
        /// <summary>
        /// Switches between the expanded panel and the icon. Collapsing saves the bubble's local
        /// Canvas position and size, clears the position and shrinks the bubble to the icon size;
        /// expanding puts back whatever was saved. The saved flags stay as they are until the next
        /// collapse resets them.
        /// </summary>
        internal void ExpandBubble(bool expand)
        {
            FrameworkElement normal = NormalPanel;
            FrameworkElement icon = IconThumb;

            // Visibility and IsEnabled change together so the hidden half does not take input; if
            // either part is missing neither is changed, but the position and size handling below
            // still runs.
            if (normal != null && icon != null)
            {
                normal.SetValue(FrameworkElement.VisibilityProperty, expand ? Visibility.Visible : Visibility.Collapsed);
                normal.SetValue(FrameworkElement.IsEnabledProperty, expand);
                icon.SetValue(FrameworkElement.VisibilityProperty, !expand ? Visibility.Visible : Visibility.Collapsed);
                icon.SetValue(FrameworkElement.IsEnabledProperty, !expand);
            }
            
            if (expand)
            {
                // Example: a bubble collapsed from Left 120, Top 40, Width 200, Height 150 returns
                // to exactly those four values here.
                if (_isPositionCached)
                {
                    _bubbleroot.SetValue(Canvas.LeftProperty, _lenX);
                    _bubbleroot.SetValue(Canvas.TopProperty, _lenY);
                }

                if (_isSizeCached)
                {
                    _bubbleroot.SetValue(FrameworkElement.WidthProperty , _lenW);
                    _bubbleroot.SetValue(FrameworkElement.HeightProperty , _lenH);
                }
                else
                {
                    // With no saved size the local Width and Height are cleared, so the size from
                    // the style, such as the default bubble size in GetDefaultBubbleStyle, applies
                    // again.
                    _bubbleroot.ClearValue(FrameworkElement.WidthProperty);
                    _bubbleroot.ClearValue(FrameworkElement.HeightProperty);
                }
            }
            else
            {
                // next collapse.
                _isPositionCached = false;
                _isSizeCached = false;
                
                // Position is saved only when both coordinates have local values; ReadLocalValue
                // gives UnsetValue.Instance for a property never set locally, and then nothing is
                // saved and expanding leaves the position as it is.
                if (_bubbleroot.ReadLocalValue(Canvas.LeftProperty) != UnsetValue.Instance &&
                    _bubbleroot.ReadLocalValue(Canvas.TopProperty) != UnsetValue.Instance)
                {
                    _lenX = (Length)_bubbleroot.GetValue(Canvas.LeftProperty);
                    _lenY = (Length)_bubbleroot.GetValue(Canvas.TopProperty);

                    _isPositionCached = true;
                }

                // Size follows the same rule: Width and Height must both be local values,
                // otherwise expanding clears them rather than restoring them.
                if (_bubbleroot.ReadLocalValue(FrameworkElement.WidthProperty) != UnsetValue.Instance &&
                    _bubbleroot.ReadLocalValue(FrameworkElement.HeightProperty) != UnsetValue.Instance)
                {
                    _lenW = (Length)_bubbleroot.GetValue(FrameworkElement.WidthProperty);
                    _lenH = (Length)_bubbleroot.GetValue(FrameworkElement.HeightProperty);

                    _isSizeCached = true;
                }

                // Clearing both coordinates removes the bubble's local position while it is
                // collapsed; the saved values bring it back on expand.
                _bubbleroot.ClearValue(Canvas.TopProperty);
                _bubbleroot.ClearValue(Canvas.LeftProperty);

                Length w, h;
                // The collapsed size is the icon thumb's Width and Height, which the default
                // template takes from the icon image; without an icon thumb, the icon image's
                // pixel size is read inside its UIContext access scope.
                if (icon != null)
                {
                    w = (Length)icon.GetValue(FrameworkElement.WidthProperty);
                    h = (Length)icon.GetValue(FrameworkElement.HeightProperty);
                }
                else
                {
                    using (ro_imagedata_Icon.UIContext.Access())
                    {
                        w = new Length(ro_imagedata_Icon.PixelWidth);
                        h = new Length(ro_imagedata_Icon.PixelHeight);
                    }
                }
                _bubbleroot.SetValue(FrameworkElement.WidthProperty, w);
                _bubbleroot.SetValue(FrameworkElement.HeightProperty, h);
            }
        }

        /// <summary>
        /// Enables exactly one of the text box and the ink canvas. The switch needs its target
        /// control: asking for ink mode without an ink canvas, or text mode without a text box,
        /// changes nothing at all.
        /// </summary>
        internal void SwitchToInkMode(bool toInkMode)
        {
            if (toInkMode && InkCanvas != null)
            {
                if (TextControl != null)
                    TextControl.IsEnabled = false;
 
                InkCanvas.IsEnabled = true;
            }
            else if (!toInkMode && TextControl != null)
            {
                if (InkCanvas != null)
                    InkCanvas.IsEnabled = false;
 
                TextControl.IsEnabled = true;
            }
        }

        /// <summary>
        /// Read-only applies to both editors: the text box through IsReadOnly, and the ink canvas
        /// by setting EditingMode to None, or back to Ink when the bubble is writable.
        /// </summary>
        internal void SetReadOnly(bool isReadOnly)
        {
            if (TextControl != null)
            {
                TextControl.SetValue(TextBox.IsReadOnlyProperty, isReadOnly);
            }

            if (InkCanvas != null)
            {
                InkCanvas.EditingMode = isReadOnly ? EditingMode.None : EditingMode.Ink;
            }
        }
        
        /// <summary>
        /// Focus goes to the text box only when the input mode is Text and a text box exists; in
        /// every other case the bubble itself takes focus.
        /// </summary>
        internal void FixFocus()
        {
            if ((StickyNoteBubble.InputModeType)_bubbleroot.GetValue(StickyNoteBubble.InputModeProperty) == StickyNoteBubble.InputModeType.Text && TextControl != null)
            {
                if (TextControl != null)
                {
                    TextControl.Focus();
                }
            }
            else
            {
                _bubbleroot.Focus();
            }
        }
        
        /// <summary>
        /// An active, expanded bubble loses its local Opacity so the style or default value
        /// applies; any other bubble gets its InactiveOpacity value as Opacity. For expanded
        /// bubbles the content is also shrunk on deactivation and restored on activation.
        /// </summary>
        internal void ActivateBubble(bool activate)
        {
            if (activate && 
                _bubbleroot.Expanded)
            {
                _bubbleroot.ClearValue(FrameworkElement.OpacityProperty);
            }
            else
            {
                _bubbleroot.SetValue(FrameworkElement.OpacityProperty, (double)_bubbleroot.GetValue(StickyNoteBubble.InactiveOpacityProperty));
            }

            if (_bubbleroot.Expanded)
            {
                // The activate flag becomes TransformContent's restore argument: true undoes any
                // shrink, false shrinks content that does not fit its viewport.
                TransformContent(activate);
            }
        }
        #endregion Internal Methods

        #region Internal Properties

        /// <summary>
        /// Smallest height that still shows the title strip, the audio panel image with its top and
        /// bottom margins, and the resize strip. Example: a 30-pixel panel image and a 12-pixel
        /// resize image give 43 + 30 + 2 * 5 + 12 = 95.
        /// </summary>
        internal static uint DefaultMinBubbleHeight
        {
            get
            {
                int buttonpanelheight, resizeheight; 

                using (ro_imagedata_AudioPanel.UIContext.Access())
                {
                    buttonpanelheight = ro_imagedata_AudioPanel.PixelHeight;
                }

                using (ro_imagedata_resize.UIContext.Access())
                {
                    resizeheight = ro_imagedata_resize.PixelHeight;
                }

                                
                return (uint)(DefaultTitleBarHeight + 
                    buttonpanelheight + 
                    2 * MarginOfAudioPanel + resizeheight);
            }
        }

        internal static uint DefaultMinBubbleWidth
        {
            get 
            {
                return SNBConstants.c_minimumBubbleWidth;
            }
        }

        /// <summary>
        /// Toolbar height is the hover-frame image height plus 4; a 20-pixel image gives 24.
        /// </summary>
        internal static uint DefaultToolBarHeight
        {
            get 
            {
                return (uint)(ro_imagedata_icon_button_hover.PixelHeight + 4);
            }
        }

        /// <summary>
        /// The part of the title strip left above the toolbar: with a 24-unit toolbar this is 43 -
        /// 24 = 19.
        /// </summary>
        internal static uint DefaultInfoBarHeight
        {
            get 
            {
                return (uint)(DefaultTitleBarHeight - DefaultToolBarHeight);
            }
        }

        /// <summary>
        /// Decoded from the same constant IdentifyStyles uses for the first default styles.
        /// </summary>
        internal static Color DefaultBackgroundColor
        {
            get
            {
                return SNBInternalHelper.ColorFromUINT(SNBConstants.c_defaultBgColor);
            }
        }
        
        /// <summary>
        /// The part properties share one lazy pattern: the first read searches and sets the cached
        /// flag even when the result is null, and nothing in this class clears these flags. The
        /// title Text lives in the title thumb's template, so the thumb is measured first and then
        /// searched.
        /// </summary>
        internal Text TitleText
        {
            get
            {
                if (!_isTitleTextCached)
                {
                    _titletext = null;

                    if (TitleThumb != null)
                    {
                        ForceToGenerateChild(TitleThumb);

                        _titletext = FindStyleControls(TitleThumb, typeof(Text)) as Text;
                    }

                    _isTitleTextCached = true;
                }

                return _titletext;
            }
        }

        internal TextBox TextControl
        {
            get
            {
                if (!_isTextboxCached)
                {
                    // The whole bubble is searched first; if no text box is there yet,
                    // ContentElement is measured so its content can be built, and the search is
                    // repeated inside it.
                    _textbox = FindStyleControls(_bubbleroot, typeof(TextBox)) as TextBox;

                    if (_textbox == null && ContentElement != null)
                    {
                        ForceToGenerateChild(ContentElement);
                        _textbox = FindStyleControls(ContentElement, typeof(TextBox)) as TextBox;
                  }

                    _isTextboxCached = true;
                }

                return _textbox;
            }
        }

        internal Image ImageElement
        {
            get
            {
                if (!_isImageElementCached)
                {
                    // Same two-step search as TextControl, for the first element whose type is
                    // exactly Image.
                    _imageElement = FindStyleControls(_bubbleroot, typeof(Image)) as Image;

                    if (_imageElement == null && ContentElement != null)
                    {
                        ForceToGenerateChild(ContentElement);
                        _imageElement = FindStyleControls(ContentElement, typeof(Image)) as Image;
                    }

                    _isImageElementCached = true;
                }

                return _imageElement;
            }
        }

        internal InkCanvas InkCanvas
        {
            get
            {
                if (!_isInkCanvasCached)
                {
                    // Same two-step search, for the first element whose type is exactly InkCanvas;
                    // SwitchToInkMode and SetReadOnly leave the ink side alone when this is null.
                    _inkCanvas = FindStyleControls(_bubbleroot, typeof(InkCanvas)) as InkCanvas;

                    if (_inkCanvas == null && ContentElement != null)
                    {
                        ForceToGenerateChild(ContentElement);
                        _inkCanvas = FindStyleControls(ContentElement, typeof(InkCanvas)) as InkCanvas;
                    }

                    _isInkCanvasCached = true;
                }

                return _inkCanvas;
            }
        }
                
        internal StickyNoteBubbleContentArea ContentArea
        {
            get 
            {
                // Searched only inside ContentElement, with no extra measure; TransformContent and
                // GetBubbleThumbnail return early when this is null.
                if (!_isContentAreaCached)
                {
                    _contentArea = null;

                    if (ContentElement != null)
                    {
                        _contentArea = FindStyleControls(ContentElement, typeof(StickyNoteBubbleContentArea)) as StickyNoteBubbleContentArea;
                    }

                    _isContentAreaCached = true;
                }

                return _contentArea; 
            }
        }

        internal FrameworkElement ContentElement
        {
            get 
            {
                if (!_isContentElementCached)
                {
                    // In the default template the Part.Content element is the ScrollViewer from
                    // the content style. If the first search misses, the ContentPresenter is
                    // measured so its content style can build, and the search runs once more;
                    // either result is cached.
                    _contentElement = FindStyleControls(_bubbleroot, (int)StickyNoteBubble.Part.Content, false);

                    // Fix ScrollViewer. 
                    if (_contentElement == null)
                    {
                        FrameworkElement contentpresenter = FindStyleControls(_bubbleroot, typeof(ContentPresenter)); 
                        if (contentpresenter != null)
                        {
                            ForceToGenerateChild(contentpresenter);
                    
                            _contentElement = FindStyleControls(_bubbleroot, (int)StickyNoteBubble.Part.Content, false);
                        }
                    }

                    _isContentElementCached = true;
                }

                return _contentElement; 
            }
        }

        internal FrameworkElement IconThumb
        {
            get
            {
                
                if (!_isIconThumbCached)
                {
                    // ExpandBubble swaps visibility only when both this and NormalPanel exist, and
                    // reads this thumb's size for the collapsed bubble.
                    _iconthumb = FindStyleControls(_bubbleroot, (int)StickyNoteBubble.Part.Icon, false);

                    _isIconThumbCached = true;
                }

                return _iconthumb;
            }
        }

        internal FrameworkElement CloseButton
        {
            get 
            {
                if (!_isCloseButtonCached)
                {
                    // Only the constructor uses the close button, to place it last in the tab
                    // order.
                    _closebutton = FindStyleControls(_bubbleroot, (int)StickyNoteBubble.Part.Close, false);

                    _isCloseButtonCached = true;
                }

                return _closebutton;
            }
        }

        internal Thumb TitleThumb
        {
            get 
            {
                if (!_isTitleThumbCached)
                {
                    // The 'as Thumb' cast yields null when the Part.Title element is some other
                    // type, and that null is cached as well.
                    _titlethumb = FindStyleControls(_bubbleroot, (int)StickyNoteBubble.Part.Title, false) as Thumb;

                    _isTitleThumbCached = true;
                }

                return _titlethumb;
            }
        }

        internal Thumb ResizeThumb
        {
            get 
            {
                if (!_isResizeThumbCached)
                {
                    // Found by Part.Resize and cast to Thumb the same way, so a non-Thumb grip is
                    // cached as null.
                    _resizethumb = FindStyleControls(_bubbleroot, (int)StickyNoteBubble.Part.Resize, false) as Thumb;

                    _isResizeThumbCached = true;
                }

                return _resizethumb;
            }
        }

        #endregion Internal Properties

        #region Private Methods

        /// <summary>
        /// Measuring with infinite available size makes the element lay out its children so the
        /// following search can find them; the returned desired size is ignored.
        /// </summary>
        private void ForceToGenerateChild(UIElement e)
        {
            Size infinitSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            FrameworkElement.MeasureChildHelper(e, infinitSize, infinitSize); 
        }

        /// <summary>
        /// Visits root's visual children in order, testing each FrameworkElement before its own
        /// subtree. A child that is not a FrameworkElement is skipped together with everything
        /// under it. The first match ends the walk, and when nothing matches the value returned is
        /// null.
        /// </summary>
        private static FrameworkElement WalkTree(UIElement root, CompareElementCallback callback, Object[] args)
        {
            if (root == null)
                return null;

            // VerifyAccess rejects calls from a thread without access to root's context, so every
            // lookup in this class must run on that thread.
            root.Context.VerifyAccess();

            FrameworkElement result = null;

            foreach (Visual v in ((IVisual)root).Children)
            {
                result = v as FrameworkElement; 
                
                if (result != null)
                {
                    if (callback(result, args) == true)
                        return result;
                    else
                    {
                        // Recursion happens only after the callback rejects this child, and a
                        // match found below it ends the whole walk.
                        result = WalkTree((UIElement) v, callback, args);

                        if (result != null)
                            return result; 
                    }
                }
            }

            return result;
        }

        private static bool CompareElementByType(FrameworkElement element, Object[] args)
        {
            // args[0] must hold a Type, as packed by the type overload of FindStyleControls.
            Type t = (Type)args[0];
            return element.GetType() == t;
        }

        /// <summary>
        /// Matches on the element's Part value read through GetControlPartValue; with isInternal
        /// true this returns false for every element.
        /// </summary>
        private static bool CompareElementByPart(FrameworkElement element, Object[] args)
        {
            StickyNoteBubble.Part part = (StickyNoteBubble.Part)args[0];
            bool isInternal = (bool)args[1];
            bool result = false;

            if (!isInternal)
            {
                StickyNoteBubble.Part eleMark = GetControlPartValue(element);

                if (eleMark == part)
                {
                    result = true;
                }
            }

            return result;
        }
               
        #region Audio Style Creators
        
        /// <summary>
        /// Builds the play/pause button style in the given color. Each state image is the
        /// color-mapped big frame combined with an uncolored glyph at the frame's pixel size. By
        /// default the button shows the inactive play image, is disabled and carries the play
        /// tooltip; triggers on AudioStateProperty, HasValidAudioDataProperty and IsMouseOver
        /// change the image, enable the button and switch the tooltip.
        /// </summary>
        private static Style CreateDefaultAudioBigButtonStyle(Color color)
        {
            Style btnstyle = new Style(typeof(Button));

            ImageData btnFrameImage = SNBInternalHelper.MapImageColors(ro_imagedata_player_bigbtn, color);
            ImageData btnInactivePlayImage = SNBInternalHelper.MapImageColors(ro_imagedata_player_play_inactive, color);
            ImageData btnInactivePauseImage = SNBInternalHelper.MapImageColors(ro_imagedata_player_pause_inactive, color);

            // play image.
            ImageData playImageN = SNBInternalHelper.CombineImages(btnFrameImage.PixelWidth, btnFrameImage.PixelHeight, btnFrameImage, ro_imagedata_player_playbtn);
            // play image hover.
            ImageData playImageH = SNBInternalHelper.CombineImages(btnFrameImage.PixelWidth, btnFrameImage.PixelHeight, btnFrameImage, ro_imagedata_player_playbtn_hover);

            // pause image.
            ImageData pauseImageN = SNBInternalHelper.CombineImages(btnFrameImage.PixelWidth, btnFrameImage.PixelHeight, btnFrameImage, ro_imagedata_player_pausebtn);
            // pause image hover.
            ImageData pauseImageH = SNBInternalHelper.CombineImages(btnFrameImage.PixelWidth, btnFrameImage.PixelHeight, btnFrameImage, ro_imagedata_player_pausebtn_hover);

            // Template: a Border named ABBtnBorder holding the ABbtnDecor decorator, which holds
            // an inner Border whose background is aliased from the button's Background, so every
            // trigger only needs to set Background.
            FrameworkElementFactory abbutton = new FrameworkElementFactory(typeof(Border), "ABBtnBorder");

            FrameworkElementFactory decorator = new FrameworkElementFactory(typeof(TransformDecorator), "ABbtnDecor");

            // disable for background size.
            decorator.SetValue(TransformDecorator.AffectsLayoutProperty, false);
               
            FrameworkElementFactory back = new FrameworkElementFactory(typeof(Border));
            back.SetValue(Border.BorderThicknessProperty, new Thickness(new Length(0)));
            back.AliasProperty(Border.BackgroundProperty, Control.BackgroundProperty);

            decorator.AppendChild(back);
            abbutton.AppendChild(decorator);

            PropertyTrigger presedtrigger = new PropertyTrigger();

            presedtrigger.Property = Button.IsPressedProperty;
            presedtrigger.Value = true;

            // While pressed, the decorator named ABbtnDecor is shifted one unit right and one
            // down; the name string must match the name given to the decorator factory.
            presedtrigger.SetValue("ABbtnDecor", TransformDecorator.TransformProperty, new TranslateTransform(1, 1));
            
            btnstyle.VisualTriggers.Add(presedtrigger);

            // Stopped with valid audio data: play image, enabled. In the Stop state without valid
            // data no trigger matches, so the disabled inactive-play default remains.
            MultiPropertyTrigger playstatetrigger = new MultiPropertyTrigger();

            Condition playstatecondition = new Condition();
            playstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            playstatecondition.Value = SNBAudioState.State.Stop;
            playstatetrigger.Conditions.Add(playstatecondition);

            Condition playdatacondition = new Condition();
            playdatacondition.Property = StickyNoteBubble.HasValidAudioDataProperty;
            playdatacondition.Value = true;
            playstatetrigger.Conditions.Add(playdatacondition);

            playstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(playImageN));
            playstatetrigger.SetValue(FrameworkElement.IsEnabledProperty, true);
            btnstyle.VisualTriggers.Add(playstatetrigger);

            //hover
            playstatetrigger = new MultiPropertyTrigger();

            // Hover variant: repeats both state conditions, adds IsMouseOver, and sets only the
            // background, so enablement still comes from the trigger above.
            playstatecondition = new Condition();
            playstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            playstatecondition.Value = SNBAudioState.State.Stop;
            playstatetrigger.Conditions.Add(playstatecondition);

            playdatacondition = new Condition();
            playdatacondition.Property = StickyNoteBubble.HasValidAudioDataProperty;
            playdatacondition.Value = true;
            playstatetrigger.Conditions.Add(playdatacondition);

            Condition hovercondition = new Condition();
            hovercondition.Property = FrameworkElement.IsMouseOverProperty;
            hovercondition.Value = true;
            playstatetrigger.Conditions.Add(hovercondition);

            playstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(playImageH));
            btnstyle.VisualTriggers.Add(playstatetrigger);

            // Paused: the same play image, enabled, with no audio-data condition; the next trigger
            // adds the hover image for this state.
            playstatetrigger = new MultiPropertyTrigger();

            playstatecondition = new Condition();
            playstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            playstatecondition.Value = SNBAudioState.State.Pause;
            playstatetrigger.Conditions.Add(playstatecondition);

            playstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(playImageN));
            playstatetrigger.SetValue(FrameworkElement.IsEnabledProperty, true);
            btnstyle.VisualTriggers.Add(playstatetrigger);

            playstatetrigger = new MultiPropertyTrigger();

            playstatecondition = new Condition();
            playstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            playstatecondition.Value = SNBAudioState.State.Pause;
            playstatetrigger.Conditions.Add(playstatecondition);

            hovercondition = new Condition();
            hovercondition.Property = FrameworkElement.IsMouseOverProperty;
            hovercondition.Value = true;
            playstatetrigger.Conditions.Add(hovercondition);
            
            playstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(playImageH));
            btnstyle.VisualTriggers.Add(playstatetrigger);

            // Playing: the pause image, enabled, and the tooltip changes to the pause string.
            playstatetrigger = new MultiPropertyTrigger();

            playstatecondition = new Condition();
            playstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            playstatecondition.Value = SNBAudioState.State.Play;
            playstatetrigger.Conditions.Add(playstatecondition);

            playstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(pauseImageN));
            playstatetrigger.SetValue(FrameworkElement.IsEnabledProperty, true);
            playstatetrigger.SetValue(Button.ToolTipProperty, SNBInternalHelper.GetLocString(SNBConstants.c_idTTPause));
            btnstyle.VisualTriggers.Add(playstatetrigger);

            playstatetrigger = new MultiPropertyTrigger();

            playstatecondition = new Condition();
            playstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            playstatecondition.Value = SNBAudioState.State.Play;
            playstatetrigger.Conditions.Add(playstatecondition);

            hovercondition = new Condition();
            hovercondition.Property = FrameworkElement.IsMouseOverProperty;
            hovercondition.Value = true;
            playstatetrigger.Conditions.Add(hovercondition);
            
            playstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(pauseImageH));
            btnstyle.VisualTriggers.Add(playstatetrigger);

            // Recording: the inactive pause image and the button disabled, so play/pause cannot be
            // used during a recording.
            PropertyTrigger propertytrigger = new PropertyTrigger();

            propertytrigger.Property = StickyNoteBubble.AudioStateProperty;
            propertytrigger.Value = SNBAudioState.State.Record;
            propertytrigger.SetValue(Button.BackgroundProperty, new ImageBrush(btnInactivePauseImage));
            propertytrigger.SetValue(FrameworkElement.IsEnabledProperty, false);

            btnstyle.VisualTriggers.Add(propertytrigger);

            // Defaults for any combination no trigger matches, such as Stop without valid audio
            // data.
            btnstyle.SetValue(Button.BackgroundProperty, new ImageBrush(btnInactivePlayImage));
            btnstyle.SetValue(FrameworkElement.IsEnabledProperty, false);
            btnstyle.SetValue(Button.ToolTipProperty, SNBInternalHelper.GetLocString(SNBConstants.c_idTTPlay));
            
            btnstyle.VisualTree = abbutton;
            return btnstyle;
        }
                
        /// <summary>
        /// Builds the record/stop button style in the same way from the small frame. Default:
        /// inactive record image, disabled, record tooltip. Stopped with recording enabled shows
        /// the record image; playing, paused and recording all show the stop image with the stop
        /// tooltip, each with its own hover variant.
        /// </summary>
        private static Style CreateDefaultAudioSmallButtonStyle(Color color)
        {
            Style btnstyle = new Style(typeof(Button));

            ImageData btnFrameImage = SNBInternalHelper.MapImageColors(ro_imagedata_player_smallbtn, color);
            ImageData btnInactiveRecImage = SNBInternalHelper.MapImageColors(ro_imagedata_player_rec_inactive, color);

            // rec image.
            ImageData recImageN = SNBInternalHelper.CombineImages(btnFrameImage.PixelWidth, btnFrameImage.PixelHeight, btnFrameImage, ro_imagedata_player_recbtn);
            // rec image hover.
            ImageData recImageH = SNBInternalHelper.CombineImages(btnFrameImage.PixelWidth, btnFrameImage.PixelHeight, btnFrameImage, ro_imagedata_player_recbtn_hover);

            // stop image.
            ImageData stopImageN = SNBInternalHelper.CombineImages(btnFrameImage.PixelWidth, btnFrameImage.PixelHeight, btnFrameImage, ro_imagedata_player_stopbtn);
            // stop image hover.
            ImageData stopImageH = SNBInternalHelper.CombineImages(btnFrameImage.PixelWidth, btnFrameImage.PixelHeight, btnFrameImage, ro_imagedata_player_stopbtn_hover);

            FrameworkElementFactory abbutton = new FrameworkElementFactory(typeof(Border), "ABBtnBorder");
            // The decorator's name, ASbtnDecor, is what the pressed trigger's setter targets, so
            // the two strings must stay equal.
            FrameworkElementFactory decorator = new FrameworkElementFactory(typeof(TransformDecorator), "ASbtnDecor");

            // make the rending scale invisable for background images.
            decorator.SetValue(TransformDecorator.AffectsLayoutProperty, false);

            FrameworkElementFactory back = new FrameworkElementFactory(typeof(Border));
            back.SetValue(Border.BorderThicknessProperty, new Thickness(new Length(0)));
            back.AliasProperty(Border.BackgroundProperty, Control.BackgroundProperty);
            decorator.AppendChild(back);

            abbutton.AppendChild(decorator);

            PropertyTrigger presedtrigger = new PropertyTrigger();

            presedtrigger.Property = Button.IsPressedProperty;
            presedtrigger.Value = true;

            presedtrigger.SetValue("ASbtnDecor", TransformDecorator.TransformProperty, new TranslateTransform(1, 1));
            
            btnstyle.VisualTriggers.Add(presedtrigger);
            
            // Stop together with IsAudioRecordEnabled true: record image, enabled. In Stop with
            // recording disabled the disabled default remains.
            MultiPropertyTrigger recordstatetrigger = new MultiPropertyTrigger();

            Condition recordstatecondition = new Condition();
            recordstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            recordstatecondition.Value = SNBAudioState.State.Stop;
            recordstatetrigger.Conditions.Add(recordstatecondition);

            Condition recordModecondition = new Condition();
            recordModecondition.Property = StickyNoteBubble.IsAudioRecordEnabledProperty;
            recordModecondition.Value = true;
            recordstatetrigger.Conditions.Add(recordModecondition);

            recordstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(recImageN));
            recordstatetrigger.SetValue(FrameworkElement.IsEnabledProperty, true);
            btnstyle.VisualTriggers.Add(recordstatetrigger);
            //hover
            recordstatetrigger = new MultiPropertyTrigger();

            // Hover variant of the record state: both conditions again plus IsMouseOver, changing
            // only the background.
            recordstatecondition = new Condition();
            recordstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            recordstatecondition.Value = SNBAudioState.State.Stop;
            recordstatetrigger.Conditions.Add(recordstatecondition);

            recordModecondition = new Condition();
            recordModecondition.Property = StickyNoteBubble.IsAudioRecordEnabledProperty;
            recordModecondition.Value = true;
            recordstatetrigger.Conditions.Add(recordModecondition);

            Condition hovercondition = new Condition();
            hovercondition.Property = FrameworkElement.IsMouseOverProperty;
            hovercondition.Value = true;
            recordstatetrigger.Conditions.Add(hovercondition);

            recordstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(recImageH));
            btnstyle.VisualTriggers.Add(recordstatetrigger);

            recordstatetrigger = new MultiPropertyTrigger();

            // Playing: the button turns into an enabled stop button with the stop tooltip.
            recordstatecondition = new Condition();
            recordstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            recordstatecondition.Value = SNBAudioState.State.Play;
            recordstatetrigger.Conditions.Add(recordstatecondition);

            recordstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(stopImageN));
            recordstatetrigger.SetValue(FrameworkElement.IsEnabledProperty, true);
            recordstatetrigger.SetValue(Button.ToolTipProperty, SNBInternalHelper.GetLocString(SNBConstants.c_idTTStop));
            btnstyle.VisualTriggers.Add(recordstatetrigger);

            recordstatetrigger = new MultiPropertyTrigger();

            recordstatecondition = new Condition();
            recordstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            recordstatecondition.Value = SNBAudioState.State.Play;
            recordstatetrigger.Conditions.Add(recordstatecondition);

            hovercondition = new Condition();
            hovercondition.Property = FrameworkElement.IsMouseOverProperty;
            hovercondition.Value = true;
            recordstatetrigger.Conditions.Add(hovercondition);

            recordstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(stopImageH));
            btnstyle.VisualTriggers.Add(recordstatetrigger);

             recordstatetrigger = new MultiPropertyTrigger();

            // Paused: also an enabled stop button, so playback can be ended from the pause state.
            recordstatecondition = new Condition();
            recordstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            recordstatecondition.Value = SNBAudioState.State.Pause;
            recordstatetrigger.Conditions.Add(recordstatecondition);

            recordstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(stopImageN));
            recordstatetrigger.SetValue(FrameworkElement.IsEnabledProperty, true);
            recordstatetrigger.SetValue(Button.ToolTipProperty, SNBInternalHelper.GetLocString(SNBConstants.c_idTTStop));
            btnstyle.VisualTriggers.Add(recordstatetrigger);
            // hover
            recordstatetrigger = new MultiPropertyTrigger();

            recordstatecondition = new Condition();
            recordstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            recordstatecondition.Value = SNBAudioState.State.Pause;
            recordstatetrigger.Conditions.Add(recordstatecondition);

            hovercondition = new Condition();
            hovercondition.Property = FrameworkElement.IsMouseOverProperty;
            hovercondition.Value = true;
            recordstatetrigger.Conditions.Add(hovercondition);

            recordstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(stopImageH));
            btnstyle.VisualTriggers.Add(recordstatetrigger);

            recordstatetrigger = new MultiPropertyTrigger();

            // Recording: the same stop button, which is the control that ends a recording.
            recordstatecondition = new Condition();
            recordstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            recordstatecondition.Value = SNBAudioState.State.Record;
            recordstatetrigger.Conditions.Add(recordstatecondition);

            recordstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(stopImageN));
            recordstatetrigger.SetValue(FrameworkElement.IsEnabledProperty, true);
            recordstatetrigger.SetValue(Button.ToolTipProperty, SNBInternalHelper.GetLocString(SNBConstants.c_idTTStop));
            btnstyle.VisualTriggers.Add(recordstatetrigger);
            //hover
            recordstatetrigger = new MultiPropertyTrigger();

            recordstatecondition = new Condition();
            recordstatecondition.Property = StickyNoteBubble.AudioStateProperty;
            recordstatecondition.Value = SNBAudioState.State.Record;
            recordstatetrigger.Conditions.Add(recordstatecondition);

            hovercondition = new Condition();
            hovercondition.Property = FrameworkElement.IsMouseOverProperty;
            hovercondition.Value = true;
            recordstatetrigger.Conditions.Add(hovercondition);

            recordstatetrigger.SetValue(Button.BackgroundProperty, new ImageBrush(stopImageH));
            btnstyle.VisualTriggers.Add(recordstatetrigger);

            // Defaults for any state no trigger covers, such as Stop while recording is disabled.
            btnstyle.SetValue(Button.BackgroundProperty, new ImageBrush(btnInactiveRecImage));
            btnstyle.SetValue(FrameworkElement.IsEnabledProperty, false);
            btnstyle.SetValue(Button.ToolTipProperty, SNBInternalHelper.GetLocString(SNBConstants.c_idTTRecord));

            btnstyle.VisualTree = abbutton;
            return btnstyle;
        }

        /// <summary>
        /// Builds the audio slider style: an SNBAudioSilderBorder holding a TransformDecorator that
        /// holds a thumb sized to the thumb image. The thumb is moved down by half the height
        /// difference between gutter and thumb so it sits centered on the gutter; a 12-pixel gutter
        /// and an 8-pixel thumb give (12 - 8) / 2 = 2. Integer division drops the half pixel when
        /// the difference is odd.
        /// </summary>
        private static Style CreateDefaultAudioSliderStyle(Color color)
        {
            Style thumbstyle;

            Style slidestyle = new Style(typeof(SNBAudioSlider));

            ImageData gutterImageN = SNBInternalHelper.MapImageColors(ro_imagedata_player_gutter, color);
            ImageData thumbImageN = SNBInternalHelper.MapImageColors(ro_imagedata_player_thumb, color);
            ImageData thumbImageH = SNBInternalHelper.MapImageColors(ro_imagedata_player_thumb_hover, color);

            int gutterVerticalOffset = (gutterImageN.PixelHeight - thumbImageN.PixelHeight) / 2;

            FrameworkElementFactory sliderborder = new FrameworkElementFactory(typeof(SNBAudioSilderBorder));

            FrameworkElementFactory gutterDeco = new FrameworkElementFactory(typeof(TransformDecorator)); 

            FrameworkElementFactory thumb = new FrameworkElementFactory(typeof(Thumb));
            Length thumbWidth, thumbHeight;

            // The thumb's size comes from the uncolored thumb image's pixel size, read inside that
            // image's UIContext access scope.
            using (ro_imagedata_player_thumb.UIContext.Access())
            {
                thumbWidth = new Length(ro_imagedata_player_thumb.PixelWidth);
                thumbHeight = new Length(ro_imagedata_player_thumb.PixelHeight);
            }

            thumb.SetValue(FrameworkElement.WidthProperty, thumbWidth);
            thumb.SetValue(FrameworkElement.HeightProperty, thumbHeight);

            thumbstyle = new Style(typeof(Thumb));
            FrameworkElementFactory thumbLook = new FrameworkElementFactory(typeof(Border));
            thumbLook.SetValue(Border.BackgroundProperty, new ImageBrush(thumbImageN));
            thumbstyle.VisualTree = thumbLook;
            thumb.SetValue(FrameworkElement.StyleProperty, thumbstyle);

            // The centering offset is a translation on the decorator, not a margin on the thumb.
            gutterDeco.SetValue(TransformDecorator.TransformProperty, new TranslateTransform(0, gutterVerticalOffset));
            gutterDeco.SetValue(TransformDecorator.AffectsLayoutProperty, false);

            gutterDeco.AppendChild(thumb);
            sliderborder.AppendChild(gutterDeco);

            slidestyle.VisualTree = sliderborder;

            return slidestyle;
        }
        #endregion Audio Style Creators
        
        /// <summary>
        /// Renders visual into a new width by height ARGB32 ImageData at 96 dpi. A GDI+ bitmap is
        /// created and locked to provide the start address and stride the ImageData is built from,
        /// and ImageVisualManager then renders the visual into that ImageData. Off the dispatcher
        /// thread the result is null.
        /// </summary>
        private ImageData GenerateImageDataFromVisual(Visual visual, int width, int height)
        {
            ImageData result = null;

            if (visual.Context.IsDispatcherThread)
            {
                try
                {
                    // A width or height of zero makes the Bitmap constructor throw, and the catch
                    // below turns that into a null result.
                    System.Drawing.Bitmap outputImage = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    
                    using (outputImage)
                    {
                        System.Drawing.Imaging.BitmapData bits = outputImage.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                        result = new ImageData(width, 
                                               height, 
                                               96,
                                               96,
                                               System.Windows.Media.PixelFormats.ARGB32, 
                                               new ImagePalette(), 
                                               bits.Scan0, 
                                               bits.Stride, 
                                               true, 
                                               new IntegerRect(0,0,width,height), 
                                               new ImageSizeOptions(true, width, height));
                        
                        outputImage.UnlockBits(bits);
                    }

                    if (result != null)
                    {
                        // Render it. 
                        ImageVisualManager manager = new ImageVisualManager(result);
                        
                        manager.Render(visual);
                    }
                }
                catch (Exception )
                {
                    // Every exception is swallowed; callers only ever see a null image.
                    result = null;
                }
            }

            return result;
        }

        #endregion Private Methods

#region Private Helpers -- UI adjustment

        /// <summary>
        /// Checks each colorable part once: a part that exists and has no Style gets its default
        /// style in the default color, and its flag is set so ApplyColor can recolor it later.
        /// Parts missing from the tree or already styled are left alone and are never recolored.
        /// </summary>
        private void IdentifyStyles()
        {
           Color defaultColor = SNBInternalHelper.ColorFromUINT(SNBConstants.c_defaultBgColor);

            if (NormalPanel != null && NormalPanel.GetValue(FrameworkElement.StyleProperty) == null)
            {
                SetDefaultNormalPanelStyle(defaultColor);
                _isDefaultNormalPanelStyle = true;
            }
            
            if (IconThumb != null && IconThumb.GetValue(FrameworkElement.StyleProperty) == null)
            {
                SetDefaultIconStyle(defaultColor);
                _isDefaultIconStyle = true;
            }

            if (_toolbuttons[StickyNoteBubble.Part.Clear] != null && _toolbuttons[StickyNoteBubble.Part.Clear].GetValue(FrameworkElement.StyleProperty) == null)
            {
                SetDefaultToolbarButtonStyle(StickyNoteBubble.Part.Clear, defaultColor);
                _isDefaultClearButtonStyle = true;
            }
            if (_toolbuttons[StickyNoteBubble.Part.ToggleAudioUI] != null && _toolbuttons[StickyNoteBubble.Part.ToggleAudioUI].GetValue(FrameworkElement.StyleProperty) == null)
            {
                SetDefaultToolbarButtonStyle(StickyNoteBubble.Part.ToggleAudioUI, defaultColor);
                _isDefaultToggleAudioButtonStyle = true;
            }
            if (_toolbuttons[StickyNoteBubble.Part.ToggleInput] != null && _toolbuttons[StickyNoteBubble.Part.ToggleInput].GetValue(FrameworkElement.StyleProperty) == null)
            {
                SetDefaultToolbarButtonStyle(StickyNoteBubble.Part.ToggleInput, defaultColor);
                _isDefaultToggleInputStyle = true;
            }

            if (AudioPanel != null && AudioPanel.GetValue(FrameworkElement.StyleProperty) == null)
            {
                SetDefaultAudioPanelStyle(defaultColor);
                _isDefaultAudioPanelStyle = true;
            }
        }


        /// <summary>
        /// The panel's normal background is a nine-grid brush over the color-mapped flat body
        /// image; when the bubble's Attached property is false the trigger swaps in a nine-grid
        /// brush over the other body image. Both brushes share the four nine-grid margins from
        /// SNBConstants, and GetBubbleThumbnail reads this kind of brush back from the panel.
        /// </summary>
        private void SetDefaultNormalPanelStyle(Color color)
        {
            Style style = new Style(typeof(DockPanel));

            // Normal
            NineGridBrush normalframe = new NineGridBrush(SNBInternalHelper.MapImageColors(ro_imagedata_FlatBubbleBody, color), SNBConstants.c_ninegridLeftMargin, SNBConstants.c_ninegridRightMargin, SNBConstants.c_ninegridTopMargin, SNBConstants.c_ninegridBottomMargin);
            style.SetValue(Panel.BackgroundProperty, normalframe);

            NineGridBrush attachedframe = new NineGridBrush(SNBInternalHelper.MapImageColors(ro_imagedata_BubbleBody, color), SNBConstants.c_ninegridLeftMargin, SNBConstants.c_ninegridRightMargin, SNBConstants.c_ninegridTopMargin, SNBConstants.c_ninegridBottomMargin);

            PropertyTrigger personalizedTrigger = new PropertyTrigger();

            personalizedTrigger.Property = StickyNoteBubble.AttachedProperty; 
            personalizedTrigger.Value = false;
            personalizedTrigger.SetValue(DockPanel.BackgroundProperty, attachedframe);

            style.VisualTriggers.Add(personalizedTrigger);

            NormalPanel.SetValue(FrameworkElement.StyleProperty, style);
        }

        /// <summary>
        /// The icon's look is a Border painted with the color-mapped icon image; the thumb's size
        /// still comes from the template.
        /// </summary>
        private void SetDefaultIconStyle(Color color)
        {
            Style icon = new Style(typeof(Thumb));
            FrameworkElementFactory iconSite = new FrameworkElementFactory(typeof(Border));
            iconSite.SetValue(Border.BackgroundProperty, new ImageBrush(SNBInternalHelper.MapImageColors(ro_imagedata_Icon, color)));
            icon.VisualTree = iconSite;
            IconThumb.SetValue(FrameworkElement.StyleProperty, icon);
        }

        /// <summary>
        /// Builds one toolbar button style for part, and returns without change for any part other
        /// than Clear, ToggleAudioUI or ToggleInput. The normal image is the color-mapped glyph;
        /// the hover and pressed images are the color-mapped hover or pressed frame combined with
        /// the uncolored glyph.
        /// </summary>
        private void SetDefaultToolbarButtonStyle(StickyNoteBubble.Part part, Color color)
        {
            FrameworkElement element = _toolbuttons[part];
            
            ImageData iconButtonHIData = SNBInternalHelper.MapImageColors(ro_imagedata_icon_button_hover, color);
            ImageData iconButtonPressedIData = SNBInternalHelper.MapImageColors(ro_imagedata_icon_button_down, color);
            
            int icon_buttonWidth, icon_buttonHeight;

            // Both combined images, the pressed one included, are built at the hover frame's pixel
            // size.
            using (ro_imagedata_icon_button_hover.UIContext.Access())
            {
                icon_buttonWidth = ro_imagedata_icon_button_hover.PixelWidth;
                icon_buttonHeight = ro_imagedata_icon_button_hover.PixelHeight;
            }

            ImageData iconImageNo;
            ImageData iconButtonIDataH;
            ImageData iconButtonIDataP;
            String detailedTooptip;

            switch(part)
            {
                case StickyNoteBubble.Part.Clear:
                    iconImageNo =  SNBInternalHelper.MapImageColors(ro_imagedata_delete_btn, color);
                    iconButtonIDataH = SNBInternalHelper.CombineImages(icon_buttonWidth, icon_buttonHeight, iconButtonHIData, ro_imagedata_delete_btn_hover);
                    iconButtonIDataP = SNBInternalHelper.CombineImages(icon_buttonWidth, icon_buttonHeight, iconButtonPressedIData, ro_imagedata_delete_btn_down);
                    detailedTooptip = SNBInternalHelper.GetLocString(SNBConstants.c_idTTClear);
                    break;
                
                case StickyNoteBubble.Part.ToggleAudioUI: 
                    iconImageNo =  SNBInternalHelper.MapImageColors(ro_imagedata_audio_btn, color);
                    iconButtonIDataH = SNBInternalHelper.CombineImages(icon_buttonWidth, icon_buttonHeight, iconButtonHIData, ro_imagedata_audio_btn_hover);
                    iconButtonIDataP = SNBInternalHelper.CombineImages(icon_buttonWidth, icon_buttonHeight, iconButtonPressedIData, ro_imagedata_audio_btn_down);
                    detailedTooptip = SNBInternalHelper.GetLocString(SNBConstants.c_idTTToggleAudio);
                    break;

                case StickyNoteBubble.Part.ToggleInput:
                    iconImageNo = SNBInternalHelper.MapImageColors(ro_imagedata_penkb_btn, color);
                    iconButtonIDataH = SNBInternalHelper.CombineImages(icon_buttonWidth, icon_buttonHeight, iconButtonHIData, ro_imagedata_penkb_btn_hover);
                    iconButtonIDataP = SNBInternalHelper.CombineImages(icon_buttonWidth, icon_buttonHeight, iconButtonPressedIData, ro_imagedata_penkb_btn_down);
                    detailedTooptip = SNBInternalHelper.GetLocString(SNBConstants.c_idTTToggleInk);
                    break;
                
                default: 
                    return;
            }
            
            // Make Button Style. 
            Style style = new Style(typeof(Button));
            
            // Apply Normal Style.
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border)); 
            // The Border aliases Background, BorderThickness and BorderBrush from the button, so
            // triggers that set the background change the picture and the border values from
            // OnIsFocusedChanged reach it.
            style.VisualTree = border;
            
            border.AliasProperty(Border.BackgroundProperty, Control.BackgroundProperty);
            border.AliasProperty(Border.BorderThicknessProperty, Control.BorderThicknessProperty);
            border.AliasProperty(Border.BorderBrushProperty, Control.BorderBrushProperty);

            // Normal state: glyph image, zero-width border and the part's tooltip.
            style.SetValue(Border.BackgroundProperty, new ImageBrush(iconImageNo));
            style.SetValue(Border.BorderThicknessProperty, new Thickness(new Length(0)));
            style.SetValue(Button.ToolTipProperty, detailedTooptip);
            
            // Hover and then pressed, each replacing only the background image; the pressed
            // trigger is added after the hover one.
            PropertyTrigger propertytrigger = new PropertyTrigger();
            propertytrigger.Property = Button.IsMouseOverProperty;
            propertytrigger.Value = true;
            propertytrigger.SetValue(Border.BackgroundProperty, new ImageBrush(iconButtonIDataH));
            style.VisualTriggers.Add(propertytrigger);

            propertytrigger = new PropertyTrigger();
            propertytrigger.Property = Button.IsPressedProperty;
            propertytrigger.Value = true;
            propertytrigger.SetValue(Border.BackgroundProperty, new ImageBrush(iconButtonIDataP));
            style.VisualTriggers.Add(propertytrigger);

            // The audio toggle shows its pressed image whenever the audio UI is visible, so it
            // reads as switched on.
            if (part == StickyNoteBubble.Part.ToggleAudioUI)
            {
                // Audio UI visible. 
                propertytrigger = new PropertyTrigger();
                propertytrigger.Property = StickyNoteBubble.AudioUIVisibleProperty;
                propertytrigger.Value = true;
                propertytrigger.SetValue(Border.BackgroundProperty, new ImageBrush(iconButtonIDataP));
                style.VisualTriggers.Add(propertytrigger);
            }
            else if (part == StickyNoteBubble.Part.ToggleInput)
            {
                // Inputmode is text.
                iconImageNo = SNBInternalHelper.MapImageColors(ro_imagedata_penkb_btn_checked, color);
                iconButtonIDataH = SNBInternalHelper.CombineImages(icon_buttonWidth, icon_buttonHeight, iconButtonHIData, ro_imagedata_penkb_btn_checked_hover);
                iconButtonIDataP = SNBInternalHelper.CombineImages(icon_buttonWidth, icon_buttonHeight, iconButtonPressedIData, ro_imagedata_penkb_btn_checked_down);
                detailedTooptip = SNBInternalHelper.GetLocString(SNBConstants.c_idTTToggleText);

                // In Text input mode the input toggle uses the checked glyph set and the text
                // tooltip, and the two multi-condition triggers after it give the Text-mode hover
                // and pressed images. The three image variables were reassigned just above; the
                // brushes already created for the earlier triggers keep the earlier images.
                propertytrigger = new PropertyTrigger();
                propertytrigger.Property = StickyNoteBubble.InputModeProperty;
                propertytrigger.Value = StickyNoteBubble.InputModeType.Text;
                propertytrigger.SetValue(Border.BackgroundProperty, new ImageBrush(iconImageNo));
                propertytrigger.SetValue(Button.ToolTipProperty, detailedTooptip);
                style.VisualTriggers.Add(propertytrigger);

                MultiPropertyTrigger multiPropertytrigger = new MultiPropertyTrigger();
                Condition condition = new Condition();
                
                condition.Property = StickyNoteBubble.InputModeProperty;
                condition.Value = StickyNoteBubble.InputModeType.Text;
                multiPropertytrigger.Conditions.Add(condition);

                condition = new Condition();
                condition.Property = Button.IsMouseOverProperty;
                condition.Value = true;
                multiPropertytrigger.Conditions.Add(condition);

                multiPropertytrigger.SetValue(Border.BackgroundProperty, new ImageBrush(iconButtonIDataH));
                style.VisualTriggers.Add(multiPropertytrigger);
                multiPropertytrigger = new MultiPropertyTrigger();
                
                condition = new Condition();
                condition.Property = StickyNoteBubble.InputModeProperty;
                condition.Value = StickyNoteBubble.InputModeType.Text;
                multiPropertytrigger.Conditions.Add(condition);

                condition = new Condition();
                condition.Property = Button.IsPressedProperty;
                condition.Value = true;
                multiPropertytrigger.Conditions.Add(condition);

                multiPropertytrigger.SetValue(Border.BackgroundProperty, new ImageBrush(iconButtonIDataP));
                style.VisualTriggers.Add(multiPropertytrigger);

             }
            
            // element must be non-null here: the constructor only reaches this after checking that
            // the part exists, and ApplyColor only for parts whose flag IdentifyStyles set after
            // that check.
            element.SetValue(FrameworkElement.StyleProperty, style);
        }

        /// <summary>
        /// Builds the audio panel template: a DockPanel named ACPanel, collapsed by default and
        /// shown by a trigger on AudioUIVisibleProperty. Inside, a Border painted with the
        /// color-mapped panel image holds the play and record buttons, a Text docked right shows
        /// BubbleClipInfo, and an SNBAudioSlider fills the remaining width.
        /// </summary>
        private void SetDefaultAudioPanelStyle(Color color)
        {
            int buttonpanelstoretop = SNBConstants.c_audioBigButtonTMargin;
            int buttonpanelstoreleft = SNBConstants.c_audioBigButtonLMargin;

            ImageData audioPanelImgData = SNBInternalHelper.MapImageColors(ro_imagedata_AudioPanel, color);
            Style style = new Style(typeof(DockPanel));

            FrameworkElementFactory audiopanel = new FrameworkElementFactory(typeof(DockPanel), "ACPanel"); 

            FrameworkElementFactory audioPanelSite = new FrameworkElementFactory(typeof(Border));
            FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(DockPanel));

            // Create Play button
            FrameworkElementFactory playbt = new FrameworkElementFactory(typeof(Button)); 

            playbt.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.AudioPlayButton);
            // The play button sits c_audioBigButtonTMargin from the top and
            // c_audioBigButtonLMargin from the left of the panel image and is sized to the big
            // frame image.
            Thickness btnmargin = new Thickness(new Length(0));
            btnmargin.Top = new Length(buttonpanelstoretop);
            btnmargin.Left = new Length(buttonpanelstoreleft);
            playbt.SetValue(FrameworkElement.MarginProperty , btnmargin);
            Length len1, len2;

            using (ro_imagedata_player_bigbtn.UIContext.Access())
            {
                len1 = (Length)ro_imagedata_player_bigbtn.PixelWidth;
                len2 = (Length)ro_imagedata_player_bigbtn.PixelHeight;
            }

            playbt.SetValue(FrameworkElement.WidthProperty, len1);
            playbt.SetValue(FrameworkElement.HeightProperty, len2);
            playbt.SetValue(Button.StyleProperty, CreateDefaultAudioBigButtonStyle(color));
            stackPanel.AppendChild(playbt);

            // Create Record button
            FrameworkElementFactory recordbt = new FrameworkElementFactory(typeof(Button)); 
            recordbt.SetValue(StickyNoteBubble.PartProperty, StickyNoteBubble.Part.AudioRecordButton);

            // The record button keeps the same left margin but sits 4 units lower, and is sized to
            // the small frame image.
            Thickness recbtnmargin = new Thickness(new Length(0));
            recbtnmargin.Top = new Length(buttonpanelstoretop + 4);
            recbtnmargin.Left = new Length(buttonpanelstoreleft);
            recordbt.SetValue(FrameworkElement.MarginProperty , recbtnmargin);

            using (ro_imagedata_player_smallbtn.UIContext.Access())
            {
                len1 = (Length)ro_imagedata_player_smallbtn.PixelWidth;
                len2 = (Length)ro_imagedata_player_smallbtn.PixelHeight;
            }

            recordbt.SetValue(FrameworkElement.WidthProperty, len1);
            recordbt.SetValue(FrameworkElement.HeightProperty, len2);
            recordbt.SetValue(Button.StyleProperty, CreateDefaultAudioSmallButtonStyle(color));
            stackPanel.AppendChild(recordbt);
            
            // Embeded into a border
            audioPanelSite.SetValue(FrameworkElement.MarginProperty, new Thickness(new Length(MarginOfAudioPanel+3), new Length(MarginOfAudioPanel), new Length(0), new Length(MarginOfAudioPanel)));
            audioPanelSite.SetValue(FrameworkElement.HeightProperty, (Length)audioPanelImgData.Height);
            audioPanelSite.SetValue(FrameworkElement.WidthProperty, (Length)audioPanelImgData.Width);
            audioPanelSite.SetValue(Border.BackgroundProperty, new ImageBrush(audioPanelImgData));
            audioPanelSite.SetValue(DockPanel.DockProperty, Dock.Left); // Audio Buttons 
            audioPanelSite.AppendChild(stackPanel);

            audiopanel.AppendChild(audioPanelSite);

            FrameworkElementFactory label = new FrameworkElementFactory(typeof(Text));
            Thickness labelMargin = new Thickness();
            labelMargin.Right = new Length(MarginOfAudioPanel+3);

            // The label's text is aliased from the bubble's BubbleClipInfoProperty; it is docked
            // right at the fixed width c_widhtAudioInfo with an 8-unit right margin, and is
            // appended before the slider so the slider fills only what remains.
            label.AliasProperty(Text.TextContentProperty, StickyNoteBubble.BubbleClipInfoProperty);
            label.SetValue(DockPanel.DockProperty, Dock.Right);
            label.SetValue(FrameworkElement.MarginProperty, labelMargin);
            label.SetValue(FrameworkElement.HeightProperty, new Length(100, UnitType.Percent));
            label.SetValue(FrameworkElement.WidthProperty, (Length)SNBConstants.c_widhtAudioInfo);
            label.SetValue(Text.VerticalAlignmentProperty, VerticalAlignment.Center);
            label.SetValue(Text.HorizontalAlignmentProperty, HorizontalAlignment.Center);

            audiopanel.AppendChild(label);

            FrameworkElementFactory slider = new FrameworkElementFactory(typeof(SNBAudioSlider));
            
            int gutterHeight;
            int buttonpanelheight;

            using(ro_imagedata_AudioPanel.UIContext.Access())
            {
                buttonpanelheight = ro_imagedata_AudioPanel.PixelHeight;
            }

            using (ro_imagedata_player_gutter.UIContext.Access())
            {
                gutterHeight = ro_imagedata_player_gutter.PixelHeight;
            }
            
            Style sliderEnableStyle = CreateDefaultAudioSliderStyle(color);

            Thickness sliderMargin = new Thickness();
            sliderMargin.Left = new Length(SNBConstants.c_audioSliderLMargin);
            // Centers the slider on the panel image: MarginOfAudioPanel plus half the height
            // difference. A 30-pixel panel and a 10-pixel gutter give 5 + (30 - 10) / 2 = 15; the
            // double cast keeps the half unit when the difference is odd.
            sliderMargin.Top = new Length(MarginOfAudioPanel + ((double)buttonpanelheight - gutterHeight) / 2);
            slider.SetValue(FrameworkElement.MarginProperty, sliderMargin);
            slider.SetValue(FrameworkElement.HeightProperty, (Length)gutterHeight);
            slider.SetValue(FrameworkElement.StyleProperty, sliderEnableStyle);
            slider.SetValue(DockPanel.DockProperty, Dock.Fill);
            
            audiopanel.AppendChild(slider);

            // set to 100 Percent
            audiopanel.SetValue(FrameworkElement.WidthProperty, new Length(100, UnitType.Percent));

            // Collapsed unless AudioUIVisibleProperty is true; the trigger below reaches the panel
            // through its name ACPanel, so that name must match the factory name.
            audiopanel.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);

            PropertyTrigger propertytrigger = new PropertyTrigger();
            propertytrigger.Property = StickyNoteBubble.AudioUIVisibleProperty;
            propertytrigger.Value = true;
            propertytrigger.SetValue("ACPanel", UIElement.VisibilityProperty, Visibility.Visible);
            style.VisualTriggers.Add(propertytrigger);
            
            style.VisualTree = audiopanel;

            AudioPanel.SetValue(FrameworkElement.StyleProperty, style);
        }

        /// <summary>
        /// Sets the tab index and, for buttons only, attaches OnIsFocusedChanged; each call
        /// attaches one more handler, so a second call for the same button makes the handler run
        /// twice.
        /// </summary>
        private void SetControlTabIndex(Control control, int idx)
        {
            control.SetValue(Control.TabIndexProperty, idx);

            // A focused button shows a border (see OnIsFocusedChanged).
            if (control is Button)
            {
                control.IsFocusedChanged += new DependencyPropertyChangedEventHandler(OnIsFocusedChanged);
            }
        }

        
        #region Menu handlers

        /// <summary>
        /// Draws a 1-unit black border on a button that gains focus and clears it when focus
        /// leaves. Focus that arrives while the left mouse button is down counts as no focus, so a
        /// mouse click leaves no outline, while focus reached without the button down, such as by
        /// Tab, shows one.
        /// </summary>
        private void OnIsFocusedChanged(Object sender, DependencyPropertyChangedEventArgs args)
        {
            bool hasFocus = (bool)args.NewValue;
            
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                hasFocus = false;
            }
            
            // The sender comes through an 'as' cast; SetControlTabIndex attaches this handler only
            // to Button instances.
            Button b = sender as Button;
            b.SetValue(Border.BorderBrushProperty, new SolidColorBrush(hasFocus ? Colors.Black : Colors.Transparent)); b.SetValue(Border.BorderThicknessProperty, new Thickness(new Length(hasFocus ? 1 : 0)));
        }


        /// <summary>
        /// With restore true the content is unscaled, both scrollbars go back to Auto and the saved
        /// scroll offsets return. With restore false, content that overflows its viewport is scaled
        /// by the smaller of the width and height ratios so all of it fits.
        /// </summary>
        private void TransformContent(bool restore)
        {
            ScrollViewer content = ContentElement as ScrollViewer;
            StickyNoteBubbleContentArea contentSite = ContentArea;

            if (content == null || contentSite == null)
                return;

            // The scale goes on the content area's visual parent, which must be a
            // TransformDecorator as in the default content style; with any other parent nothing
            // changes.
            TransformDecorator presenter = ((IVisual)contentSite).Parent as TransformDecorator;
            if (presenter == null)
                return;

            if (restore)
            {
                // no longer transform the content to adapt the content site, no indicator for user that scrollbar will disappear.
                presenter.ClearValue(TransformDecorator.TransformProperty);
                content.SetValue(ScrollViewer.ScrollerVisibilityXProperty, ScrollerVisibility.Auto);
                content.SetValue(ScrollViewer.ScrollerVisibilityYProperty, ScrollerVisibility.Auto);
                // The offsets come from the last shrink; before any shrink both are 0, so
                // restoring scrolls to the top-left corner.
                content.SetValue(ScrollViewer.OffsetXProperty, _cachedScrollOffsetX);
                content.SetValue(ScrollViewer.OffsetYProperty, _cachedScrollOffsetY);
            }
            else
            {
                // The viewport size is the ScrollViewer's DesiredSize when its measure is still
                // valid; otherwise it is measured now at infinite size.
                Size measuredSize = new Size();

                if (content.IsMeasureValid)
                    measuredSize = content.DesiredSize;
                else
                {
                    Size infinitSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
                    measuredSize = FrameworkElement.MeasureChildHelper(content, infinitSize, infinitSize);
                }

                // The content area is measured with the viewport size as its available size, and
                // its desired size tells how much room the full content wants.
                Size idealSize = FrameworkElement.MeasureChildHelper(contentSite, measuredSize, measuredSize);

                // The scale is the smaller of the two ratios: a 200 by 100 viewport and a 400 by
                // 150 content area give 0.5 and 0.67, so the scale is 0.5.
                double scale = measuredSize.Width / idealSize.Width;

                scale = ((measuredSize.Height / idealSize.Height) < scale) ? (measuredSize.Height / idealSize.Height) : scale;


                // Content that already fits, with a scale of 1 or more, is left alone. Only a
                // shrink saves the scroll offsets, shows both scrollbars and scrolls to 0,0 before
                // applying the ScaleTransform.
                if (scale < 1.0)
                {
                    _cachedScrollOffsetX = (double)content.GetValue(ScrollViewer.OffsetXProperty);
                    _cachedScrollOffsetY = (double)content.GetValue(ScrollViewer.OffsetYProperty);

                    content.SetValue(ScrollViewer.ScrollerVisibilityXProperty, ScrollerVisibility.Visible);
                    content.SetValue(ScrollViewer.ScrollerVisibilityYProperty, ScrollerVisibility.Visible);
                    content.SetValue(ScrollViewer.OffsetXProperty, (double)0);
                    content.SetValue(ScrollViewer.OffsetYProperty, (double)0);

                    System.Windows.Media.ScaleTransform newtransform = new ScaleTransform(scale, scale);
                    presenter.SetValue(TransformDecorator.TransformProperty, newtransform);
                }
            }
        }

        /// <summary>
        /// Part.Normal panel, used by IdentifyStyles, ApplyColor through
        /// SetDefaultNormalPanelStyle, ExpandBubble and GetBubbleThumbnail.
        /// </summary>
        private FrameworkElement NormalPanel
        {
            get
            {
                if (!_isNormalPanelCached)
                {
                    _normalpanel = FindStyleControls(_bubbleroot, (int)StickyNoteBubble.Part.Normal, false);

                    _isNormalPanelCached = true;
                }
                return _normalpanel;
            }
        }

        /// <summary>
        /// Part.AudioPanel element; IdentifyStyles styles it only when its Style is null.
        /// </summary>
        private FrameworkElement AudioPanel
        {
            get
            {
                if (!_isAudioPanelCached)
                {
                    _audiopanel = FindStyleControls(_bubbleroot, (int)StickyNoteBubble.Part.AudioPanel, false);

                    _isAudioPanelCached = true;
                }
                return _audiopanel;
            }
        }
        
        /// <summary>
        /// Part.Attach element; only the constructor's tab order uses it.
        /// </summary>
        private FrameworkElement DetachButton
        {
            get
            {
                if (!_isDetachButtonCached)
                {
                    _detachbutton = FindStyleControls(_bubbleroot, (int)StickyNoteBubble.Part.Attach, false);

                    _isDetachButtonCached = true;
                }
                return _detachbutton;
            }
        }

        /// <summary>
        /// First element whose type is exactly Menu; ReplaceMenu overwrites the cached value when
        /// it swaps menus.
        /// </summary>
        private Menu ToolsMenu 
        {
            get
            {

                if (!_isToolsMenuCached)
                {
                    _toolsmenu = FindStyleControls(_bubbleroot, typeof(Menu)) as Menu;

                    _isToolsMenuCached = true;
                }
                return _toolsmenu;
            }
        }


        #endregion Menu handlers

        #endregion Private Helpers -- UI adjustment

        #region Data Member

        /// <summary>
        /// Lazy lookup for the three toolbar buttons keyed by Part; each of the three slots is
        /// searched once and then cached, null included.
        /// </summary>
        private class ToolbarButtons
        {
            /// <summary>
            /// Private, so code outside this class has to use the constructor that takes a bubble
            /// root.
            /// </summary>
            ToolbarButtons()
            {
            }

            internal ToolbarButtons(StickyNoteBubble root)
            { 
                _bubbleroot = root;
            }

            internal FrameworkElement this[StickyNoteBubble.Part part]
            {
                get
                {
                    int index = -1;

                    // Clear, ToggleAudioUI and ToggleInput map to slots 0, 1 and 2; every other
                    // Part returns null without searching.
                    switch(part)
                    {
                        case StickyNoteBubble.Part.Clear: index = 0; break;
                        case StickyNoteBubble.Part.ToggleAudioUI: index = 1; break;
                        case StickyNoteBubble.Part.ToggleInput: index = 2; break;
                        default: return null;
                    }

                    if (!_isButtonsCached[index])
                    {
                        _buttons[index] = FindStyleControls(_bubbleroot, (int)part, false);
                        _isButtonsCached[index] = true;
                    }

                    return _buttons[index];
                }
            }
        
            #region Data Member
            
            private StickyNoteBubble _bubbleroot;

            /// <summary>
            /// Parallel arrays indexed by the slot number from the indexer: a true flag means the
            /// matching entry holds the search result, which may be null.
            /// </summary>
            private FrameworkElement[] _buttons = new FrameworkElement[3];
            private bool[] _isButtonsCached = new bool[3];

            #endregion Data Member

        }

        #region Data member

        /// <summary>
        /// Height of the title strip in the default template, also the crop offset in
        /// GetBubbleThumbnail and a term of DefaultMinBubbleHeight and DefaultInfoBarHeight.
        /// </summary>
        private const int DefaultTitleBarHeight = 43;
        /// <summary>
        /// Top and bottom margin around the audio panel image; the left margin and the audio
        /// label's right margin are this value plus 3.
        /// </summary>
        private const int MarginOfAudioPanel = 5;

        private ToolbarButtons _toolbuttons;
        
        /// <summary>
        /// Cached tools menu, replaced directly by ReplaceMenu instead of being searched again.
        /// </summary>
        private Menu _toolsmenu = null;
        private bool _isToolsMenuCached;

        private FrameworkElement _detachbutton;
        private bool _isDetachButtonCached;

        private FrameworkElement _closebutton; // Button
        private bool _isCloseButtonCached;

        private FrameworkElement _normalpanel;
        private bool _isNormalPanelCached;

        private FrameworkElement _audiopanel;
        private bool _isAudioPanelCached;


        private FrameworkElement _iconthumb; 
        private bool _isIconThumbCached;

        private FrameworkElement _contentElement; // Can be scrollviewer or image etc.
        private bool _isContentElementCached;

        private TextBox _textbox; 
        private bool _isTextboxCached;

        private Image _imageElement;
        private bool _isImageElementCached;

        private Text _titletext;
        private bool _isTitleTextCached; 
        
        private Thumb _titlethumb;
        private bool _isTitleThumbCached;

        private Thumb _resizethumb;
        private bool _isResizeThumbCached;

        private StickyNoteBubbleContentArea _contentArea;
        private bool _isContentAreaCached;

        private InkCanvas _inkCanvas;
        private bool _isInkCanvasCached;

        /// <summary>
        /// Set by IdentifyStyles when a part started without a style; ApplyColor restyles only
        /// parts whose flag is true.
        /// </summary>
        private bool _isDefaultNormalPanelStyle;
        private bool _isDefaultIconStyle;

        private bool _isDefaultClearButtonStyle;
        private bool _isDefaultToggleAudioButtonStyle;
        private bool _isDefaultToggleInputStyle;

        private bool _isDefaultAudioPanelStyle;

        /// <summary>
        /// Scroll offsets saved when TransformContent shrinks the content and put back when it
        /// restores; both are 0 until the first shrink.
        /// </summary>
        private double _cachedScrollOffsetX;
        private double _cachedScrollOffsetY;


        #endregion Data member

        #region Resources


        /// <summary>
        /// Images load once, during type initialization, and are shared by all helpers; colored
        /// variants are made from them with MapImageColors each time a style is built.
        /// </summary>
        private static readonly ImageData ro_imagedata_BubbleBody = SNBInternalHelper.LoadImage("stickynotebubble/sticky.png");
        private static readonly ImageData ro_imagedata_FlatBubbleBody = SNBInternalHelper.LoadImage("stickynotebubble/flatsticky.png");
        private static readonly ImageData ro_imagedata_close_button = SNBInternalHelper.LoadImage("stickynotebubble/close_x.png");
        private static readonly ImageData ro_imagedata_Icon = SNBInternalHelper.LoadImage("stickynotebubble/embedded_iconized_state.png");

        private static readonly ImageData ro_imagedata_toolbar_divider = SNBInternalHelper.LoadImage("stickynotebubble/divider.png");
        
        /// <summary>
        /// The hover frame's pixel height sets DefaultToolBarHeight, and its pixel size sets the
        /// size of every combined toolbar button image.
        /// </summary>
        private static readonly ImageData ro_imagedata_icon_button_hover = SNBInternalHelper.LoadImage("stickynotebubble/icon_hover_button.png");
        private static readonly ImageData ro_imagedata_icon_button_down = SNBInternalHelper.LoadImage("stickynotebubble/icon_down_button.png");

        // delete button
        private static readonly ImageData ro_imagedata_delete_btn = SNBInternalHelper.LoadImage("stickynotebubble/delete_normal.png");
        private static readonly ImageData ro_imagedata_delete_btn_hover = SNBInternalHelper.LoadImage("stickynotebubble/delete_hover.png");
        private static readonly ImageData ro_imagedata_delete_btn_down = SNBInternalHelper.LoadImage("stickynotebubble/delete_down.png");

        // pen|keyboard button
        private static readonly ImageData ro_imagedata_penkb_btn = SNBInternalHelper.LoadImage("stickynotebubble/penkbtoggle_normal.png");
        private static readonly ImageData ro_imagedata_penkb_btn_hover = SNBInternalHelper.LoadImage("stickynotebubble/penkbtoggle_hover.png");
        private static readonly ImageData ro_imagedata_penkb_btn_down = SNBInternalHelper.LoadImage("stickynotebubble/penkbtoggle_down.png");

        private static readonly ImageData ro_imagedata_penkb_btn_checked = SNBInternalHelper.LoadImage("stickynotebubble/kb_normal.png");
        private static readonly ImageData ro_imagedata_penkb_btn_checked_hover = SNBInternalHelper.LoadImage("stickynotebubble/kb_hover.png");
        private static readonly ImageData ro_imagedata_penkb_btn_checked_down = SNBInternalHelper.LoadImage("stickynotebubble/kb_down.png");

        // audio button
        private static readonly ImageData ro_imagedata_audio_btn = SNBInternalHelper.LoadImage("stickynotebubble/audio_normal.png");
        private static readonly ImageData ro_imagedata_audio_btn_hover = SNBInternalHelper.LoadImage("stickynotebubble/audio_hover.png");
        private static readonly ImageData ro_imagedata_audio_btn_down = SNBInternalHelper.LoadImage("stickynotebubble/audio_down.png");

        /// <summary>
        /// Its Width and Height size the resize grip and the bottom strip, and its pixel height is
        /// a term of DefaultMinBubbleHeight.
        /// </summary>
        private static readonly ImageData ro_imagedata_resize = SNBInternalHelper.LoadImage("stickynotebubble/resize_corner.png");

        // Audio resource. 
        private static readonly ImageData ro_imagedata_AudioPanel = SNBInternalHelper.LoadImage("stickynotebubble/container_for_buttons.png");

        // player assets.
        // button
        private static readonly ImageData ro_imagedata_player_bigbtn = SNBInternalHelper.LoadImage("stickynotebubble/button_big.png");
        private static readonly ImageData ro_imagedata_player_smallbtn = SNBInternalHelper.LoadImage("stickynotebubble/button_small.png");

        // action
        private static readonly ImageData ro_imagedata_player_playbtn = SNBInternalHelper.LoadImage("stickynotebubble/play.png");
        private static readonly ImageData ro_imagedata_player_playbtn_hover = SNBInternalHelper.LoadImage("stickynotebubble/play_hover.png");
        private static readonly ImageData ro_imagedata_player_pausebtn = SNBInternalHelper.LoadImage("stickynotebubble/pause.png");
        private static readonly ImageData ro_imagedata_player_pausebtn_hover = SNBInternalHelper.LoadImage("stickynotebubble/pause_hover.png");

        private static readonly ImageData ro_imagedata_player_stopbtn = SNBInternalHelper.LoadImage("stickynotebubble/stop.png");
        private static readonly ImageData ro_imagedata_player_stopbtn_hover = SNBInternalHelper.LoadImage("stickynotebubble/stop_hover.png");
        private static readonly ImageData ro_imagedata_player_recbtn = SNBInternalHelper.LoadImage("stickynotebubble/rec.png");
        private static readonly ImageData ro_imagedata_player_recbtn_hover = SNBInternalHelper.LoadImage("stickynotebubble/rec_hover.png");

        // Inactive state
        private static readonly ImageData ro_imagedata_player_play_inactive = SNBInternalHelper.LoadImage("stickynotebubble/play_inactive.png");
        private static readonly ImageData ro_imagedata_player_pause_inactive = SNBInternalHelper.LoadImage("stickynotebubble/pause_inactive.png");
        private static readonly ImageData ro_imagedata_player_rec_inactive = SNBInternalHelper.LoadImage("stickynotebubble/rec_inactive.png");

        // slider
        private static readonly ImageData ro_imagedata_player_thumb = SNBInternalHelper.LoadImage("stickynotebubble/progress_slider_handle.png");
        private static readonly ImageData ro_imagedata_player_thumb_hover = SNBInternalHelper.LoadImage("stickynotebubble/progress_slider_handle_hover.png");

        private static readonly ImageData ro_imagedata_player_gutter = SNBInternalHelper.LoadImage("stickynotebubble/progress_slider_gutter.png");
        private static readonly ImageData ro_imagedata_player_gutter_hover = SNBInternalHelper.LoadImage("stickynotebubble/progress_slider_gutter_hover.png");

        // arrow for attach/detach
        private static readonly ImageData ro_imagedata_player_expandbtn = SNBInternalHelper.LoadImage("stickynotebubble/expand_button.png");

        #endregion Resources

        #region For remembering position and size (before getting to flat state)

        /// <summary>
        /// Set on collapse when both Canvas.Left and Canvas.Top had local values; _lenX and _lenY
        /// then hold them for the next expand.
        /// </summary>
        private bool _isPositionCached;
        
        private System.Windows.Length _lenX;
        private System.Windows.Length _lenY;
        
        /// <summary>
        /// Set on collapse when both Width and Height had local values, which _lenW and _lenH then
        /// hold.
        /// </summary>
        private bool _isSizeCached;
        
        private System.Windows.Length _lenW;
        private System.Windows.Length _lenH;

        #endregion For remembering position and size (before getting to flat state)

        #endregion Data Member
    }
}
