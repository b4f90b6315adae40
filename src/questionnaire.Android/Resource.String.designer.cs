#pragma warning disable 1591

namespace questionnaire.Droid {
	
	
	/// <summary>
	///  Auto generated resource class
	/// </summary>
    public partial class Resource {
        
        public class String {
            
            // aapt resource value: 0x7f0f000d
            public const int abc_action_bar_home_description = 2131623949;
            
            // aapt resource value: 0x7f0f000e
            public const int abc_action_bar_up_description = 2131623950;
            
            // aapt resource value: 0x7f0f000f
            public const int abc_action_menu_overflow_description = 2131623951;
            
            // aapt resource value: 0x7f0f0010
            public const int abc_action_mode_done = 2131623952;
            
            // aapt resource value: 0x7f0f0012
            public const int abc_activitychooserview_choose_application = 2131623954;
            
            // aapt resource value: 0x7f0f0011
            public const int abc_activity_chooser_view_see_all = 2131623953;
            
            // aapt resource value: 0x7f0f0013
            public const int abc_capital_off = 2131623955;
            
            // aapt resource value: 0x7f0f0014
            public const int abc_capital_on = 2131623956;
            
            // aapt resource value: 0x7f0f0015
            public const int abc_menu_alt_shortcut_label = 2131623957;
            
            // aapt resource value: 0x7f0f0016
            public const int abc_menu_ctrl_shortcut_label = 2131623958;
            
            // aapt resource value: 0x7f0f0017
            public const int abc_menu_delete_shortcut_label = 2131623959;
            
            // aapt resource value: 0x7f0f0018
            public const int abc_menu_enter_shortcut_label = 2131623960;
            
            // aapt resource value: 0x7f0f0019
            public const int abc_menu_function_shortcut_label = 2131623961;
            
            // aapt resource value: 0x7f0f001a
            public const int abc_menu_meta_shortcut_label = 2131623962;
            
            // aapt resource value: 0x7f0f001b
            public const int abc_menu_shift_shortcut_label = 2131623963;
            
            // aapt resource value: 0x7f0f001c
            public const int abc_menu_space_shortcut_label = 2131623964;
            
            // aapt resource value: 0x7f0f001d
            public const int abc_menu_sym_shortcut_label = 2131623965;
            
            // aapt resource value: 0x7f0f001e
            public const int abc_prepend_shortcut_label = 2131623966;
            
            // aapt resource value: 0x7f0f0020
            public const int abc_searchview_description_clear = 2131623968;
            
            // aapt resource value: 0x7f0f0021
            public const int abc_searchview_description_query = 2131623969;
            
            // aapt resource value: 0x7f0f0022
            public const int abc_searchview_description_search = 2131623970;
            
            // aapt resource value: 0x7f0f0023
            public const int abc_searchview_description_submit = 2131623971;
            
            // aapt resource value: 0x7f0f0024
            public const int abc_searchview_description_voice = 2131623972;
            
            // aapt resource value: 0x7f0f001f
            public const int abc_search_hint = 2131623967;
            
            // aapt resource value: 0x7f0f0025
            public const int abc_shareactionprovider_share_with = 2131623973;
            
            // aapt resource value: 0x7f0f0026
            public const int abc_shareactionprovider_share_with_application = 2131623974;
            
            // aapt resource value: 0x7f0f0027
            public const int abc_toolbar_collapse_description = 2131623975;
            
            // aapt resource value: 0x7f0f0028
            public const int accept = 2131623976;
            
            // aapt resource value: 0x7f0f0029
            public const int addText = 2131623977;
            
            // aapt resource value: 0x7f0f002a
            public const int appbar_scrolling_view_behavior = 2131623978;
            
            // aapt resource value: 0x7f0f0000
            public const int ApplicationName = 2131623936;
            
            // aapt resource value: 0x7f0f002b
            public const int blur = 2131623979;
            
            // aapt resource value: 0x7f0f002c
            public const int bottom_sheet_behavior = 2131623980;
            
            // aapt resource value: 0x7f0f002d
            public const int brightness = 2131623981;
            
            // aapt resource value: 0x7f0f002e
            public const int cancel = 2131623982;
            
            // aapt resource value: 0x7f0f002f
            public const int character_counter_content_description = 2131623983;
            
            // aapt resource value: 0x7f0f0030
            public const int character_counter_overflowed_content_description = 2131623984;
            
            // aapt resource value: 0x7f0f0031
            public const int character_counter_pattern = 2131623985;
            
            // aapt resource value: 0x7f0f0032
            public const int chip_text = 2131623986;
            
            // aapt resource value: 0x7f0f0033
            public const int circular = 2131623987;
            
            // aapt resource value: 0x7f0f0034
            public const int clear_text_end_icon_content_description = 2131623988;
            
            // aapt resource value: 0x7f0f0035
            public const int contrast = 2131623989;
            
            // aapt resource value: 0x7f0f0036
            public const int copy_toast_msg = 2131623990;
            
            // aapt resource value: 0x7f0f0001
            public const int Crop = 2131623937;
            
            // aapt resource value: 0x7f0f0037
            public const int decline = 2131623991;
            
            // aapt resource value: 0x7f0f0038
            public const int editText = 2131623992;
            
            // aapt resource value: 0x7f0f0039
            public const int ellipse = 2131623993;
            
            // aapt resource value: 0x7f0f0002
            public const int EnterText = 2131623938;
            
            // aapt resource value: 0x7f0f003a
            public const int error_icon_content_description = 2131623994;
            
            // aapt resource value: 0x7f0f003b
            public const int exposed_dropdown_menu_content_description = 2131623995;
            
            // aapt resource value: 0x7f0f003c
            public const int fab_transformation_scrim_behavior = 2131623996;
            
            // aapt resource value: 0x7f0f003d
            public const int fab_transformation_sheet_behavior = 2131623997;
            
            // aapt resource value: 0x7f0f003e
            public const int fallback_menu_item_copy_link = 2131623998;
            
            // aapt resource value: 0x7f0f003f
            public const int fallback_menu_item_open_in_browser = 2131623999;
            
            // aapt resource value: 0x7f0f0040
            public const int fallback_menu_item_share_link = 2131624000;
            
            // aapt resource value: 0x7f0f0041
            public const int fill = 2131624001;
            
            // aapt resource value: 0x7f0f0042
            public const int free = 2131624002;
            
            // aapt resource value: 0x7f0f0003
            public const int Hello = 2131623939;
            
            // aapt resource value: 0x7f0f0043
            public const int hide_bottom_view_on_scroll_behavior = 2131624003;
            
            // aapt resource value: 0x7f0f0044
            public const int hue = 2131624004;
            
            // aapt resource value: 0x7f0f0045
            public const int icon_content_description = 2131624005;
            
            // aapt resource value: 0x7f0f0046
            public const int library_name = 2131624006;
            
            // aapt resource value: 0x7f0f0004
            public const int Load_More = 2131623940;
            
            // aapt resource value: 0x7f0f0047
            public const int mtrl_badge_numberless_content_description = 2131624007;
            
            // aapt resource value: 0x7f0f0048
            public const int mtrl_chip_close_icon_content_description = 2131624008;
            
            // aapt resource value: 0x7f0f0049
            public const int mtrl_exceed_max_badge_number_suffix = 2131624009;
            
            // aapt resource value: 0x7f0f004a
            public const int mtrl_picker_a11y_next_month = 2131624010;
            
            // aapt resource value: 0x7f0f004b
            public const int mtrl_picker_a11y_prev_month = 2131624011;
            
            // aapt resource value: 0x7f0f004c
            public const int mtrl_picker_announce_current_selection = 2131624012;
            
            // aapt resource value: 0x7f0f004d
            public const int mtrl_picker_cancel = 2131624013;
            
            // aapt resource value: 0x7f0f004e
            public const int mtrl_picker_confirm = 2131624014;
            
            // aapt resource value: 0x7f0f004f
            public const int mtrl_picker_date_header_selected = 2131624015;
            
            // aapt resource value: 0x7f0f0050
            public const int mtrl_picker_date_header_title = 2131624016;
            
            // aapt resource value: 0x7f0f0051
            public const int mtrl_picker_date_header_unselected = 2131624017;
            
            // aapt resource value: 0x7f0f0052
            public const int mtrl_picker_day_of_week_column_header = 2131624018;
            
            // aapt resource value: 0x7f0f0053
            public const int mtrl_picker_invalid_format = 2131624019;
            
            // aapt resource value: 0x7f0f0054
            public const int mtrl_picker_invalid_format_example = 2131624020;
            
            // aapt resource value: 0x7f0f0055
            public const int mtrl_picker_invalid_format_use = 2131624021;
            
            // aapt resource value: 0x7f0f0056
            public const int mtrl_picker_invalid_range = 2131624022;
            
            // aapt resource value: 0x7f0f0057
            public const int mtrl_picker_navigate_to_year_description = 2131624023;
            
            // aapt resource value: 0x7f0f0058
            public const int mtrl_picker_out_of_range = 2131624024;
            
            // aapt resource value: 0x7f0f0059
            public const int mtrl_picker_range_header_only_end_selected = 2131624025;
            
            // aapt resource value: 0x7f0f005a
            public const int mtrl_picker_range_header_only_start_selected = 2131624026;
            
            // aapt resource value: 0x7f0f005b
            public const int mtrl_picker_range_header_selected = 2131624027;
            
            // aapt resource value: 0x7f0f005c
            public const int mtrl_picker_range_header_title = 2131624028;
            
            // aapt resource value: 0x7f0f005d
            public const int mtrl_picker_range_header_unselected = 2131624029;
            
            // aapt resource value: 0x7f0f005e
            public const int mtrl_picker_save = 2131624030;
            
            // aapt resource value: 0x7f0f005f
            public const int mtrl_picker_text_input_date_hint = 2131624031;
            
            // aapt resource value: 0x7f0f0060
            public const int mtrl_picker_text_input_date_range_end_hint = 2131624032;
            
            // aapt resource value: 0x7f0f0061
            public const int mtrl_picker_text_input_date_range_start_hint = 2131624033;
            
            // aapt resource value: 0x7f0f0062
            public const int mtrl_picker_text_input_day_abbr = 2131624034;
            
            // aapt resource value: 0x7f0f0063
            public const int mtrl_picker_text_input_month_abbr = 2131624035;
            
            // aapt resource value: 0x7f0f0064
            public const int mtrl_picker_text_input_year_abbr = 2131624036;
            
            // aapt resource value: 0x7f0f0065
            public const int mtrl_picker_toggle_to_calendar_input_mode = 2131624037;
            
            // aapt resource value: 0x7f0f0066
            public const int mtrl_picker_toggle_to_day_selection = 2131624038;
            
            // aapt resource value: 0x7f0f0067
            public const int mtrl_picker_toggle_to_text_input_mode = 2131624039;
            
            // aapt resource value: 0x7f0f0068
            public const int mtrl_picker_toggle_to_year_selection = 2131624040;
            
            // aapt resource value: 0x7f0f0069
            public const int ok = 2131624041;
            
            // aapt resource value: 0x7f0f006a
            public const int original = 2131624042;
            
            // aapt resource value: 0x7f0f006b
            public const int outline = 2131624043;
            
            // aapt resource value: 0x7f0f006c
            public const int overflow_tab_title = 2131624044;
            
            // aapt resource value: 0x7f0f006d
            public const int password_toggle_content_description = 2131624045;
            
            // aapt resource value: 0x7f0f006e
            public const int path_password_eye = 2131624046;
            
            // aapt resource value: 0x7f0f006f
            public const int path_password_eye_mask_strike_through = 2131624047;
            
            // aapt resource value: 0x7f0f0070
            public const int path_password_eye_mask_visible = 2131624048;
            
            // aapt resource value: 0x7f0f0071
            public const int path_password_strike_through = 2131624049;
            
            // aapt resource value: 0x7f0f0072
            public const int popup_message = 2131624050;
            
            // aapt resource value: 0x7f0f0073
            public const int reset = 2131624051;
            
            // aapt resource value: 0x7f0f0074
            public const int saturation = 2131624052;
            
            // aapt resource value: 0x7f0f0075
            public const int save = 2131624053;
            
            // aapt resource value: 0x7f0f0076
            public const int saving = 2131624054;
            
            // aapt resource value: 0x7f0f0077
            public const int search_menu_title = 2131624055;
            
            // aapt resource value: 0x7f0f0078
            public const int sfnumericupdown_decrement_button_accessibility_label = 2131624056;
            
            // aapt resource value: 0x7f0f0079
            public const int sfnumericupdown_increment_button_accessibility_label = 2131624057;
            
            // aapt resource value: 0x7f0f0005
            public const int SfPdfViewerCancel = 2131623941;
            
            // aapt resource value: 0x7f0f0006
            public const int SfPdfViewerCopy = 2131623942;
            
            // aapt resource value: 0x7f0f0007
            public const int SfPdfViewerHighlight = 2131623943;
            
            // aapt resource value: 0x7f0f0008
            public const int SfPdfViewerHyperlinkMessage = 2131623944;
            
            // aapt resource value: 0x7f0f0009
            public const int SfPdfViewerHyperlinkMessageTitle = 2131623945;
            
            // aapt resource value: 0x7f0f000a
            public const int SfPdfViewerHyperlinkOpen = 2131623946;
            
            // aapt resource value: 0x7f0f000b
            public const int SfPdfViewerStrikethrough = 2131623947;
            
            // aapt resource value: 0x7f0f000c
            public const int SfPdfViewerUnderline = 2131623948;
            
            // aapt resource value: 0x7f0f007a
            public const int sfpdfviewer_annotationsbackbutton = 2131624058;
            
            // aapt resource value: 0x7f0f007b
            public const int sfpdfviewer_annotationsbutton = 2131624059;
            
            // aapt resource value: 0x7f0f007c
            public const int sfpdfviewer_arrowbackbutton = 2131624060;
            
            // aapt resource value: 0x7f0f007d
            public const int sfpdfviewer_arrowbutton = 2131624061;
            
            // aapt resource value: 0x7f0f007e
            public const int sfpdfviewer_backbutton = 2131624062;
            
            // aapt resource value: 0x7f0f007f
            public const int sfpdfviewer_blackcolorbutton = 2131624063;
            
            // aapt resource value: 0x7f0f0080
            public const int sfpdfviewer_bookmarksbackbutton = 2131624064;
            
            // aapt resource value: 0x7f0f0081
            public const int sfpdfviewer_bookmarksbutton = 2131624065;
            
            // aapt resource value: 0x7f0f0082
            public const int sfpdfviewer_bookmarksclosebutton = 2131624066;
            
            // aapt resource value: 0x7f0f0083
            public const int sfpdfviewer_cancel = 2131624067;
            
            // aapt resource value: 0x7f0f0084
            public const int sfpdfviewer_cancelsearchbutton = 2131624068;
            
            // aapt resource value: 0x7f0f0085
            public const int sfpdfviewer_clearsearchbutton = 2131624069;
            
            // aapt resource value: 0x7f0f0086
            public const int sfpdfviewer_colorbutton = 2131624070;
            
            // aapt resource value: 0x7f0f0087
            public const int sfpdfviewer_continuouspagebutton = 2131624071;
            
            // aapt resource value: 0x7f0f0088
            public const int sfpdfviewer_cyancolorbutton = 2131624072;
            
            // aapt resource value: 0x7f0f0089
            public const int sfpdfviewer_deletebutton = 2131624073;
            
            // aapt resource value: 0x7f0f008a
            public const int sfpdfviewer_done = 2131624074;
            
            // aapt resource value: 0x7f0f008b
            public const int sfpdfviewer_ellipsebackbutton = 2131624075;
            
            // aapt resource value: 0x7f0f008c
            public const int sfpdfviewer_ellipsebutton = 2131624076;
            
            // aapt resource value: 0x7f0f008d
            public const int sfpdfviewer_fontsizebutton = 2131624077;
            
            // aapt resource value: 0x7f0f008e
            public const int sfpdfviewer_freetextbutton = 2131624078;
            
            // aapt resource value: 0x7f0f008f
            public const int sfpdfviewer_greencolorbutton = 2131624079;
            
            // aapt resource value: 0x7f0f0090
            public const int sfpdfviewer_highlightbutton = 2131624080;
            
            // aapt resource value: 0x7f0f0091
            public const int sfpdfviewer_highlighttextbackbutton = 2131624081;
            
            // aapt resource value: 0x7f0f0092
            public const int sfpdfviewer_hinttext = 2131624082;
            
            // aapt resource value: 0x7f0f0093
            public const int sfpdfviewer_inkbackbutton = 2131624083;
            
            // aapt resource value: 0x7f0f0094
            public const int sfpdfviewer_inkbutton = 2131624084;
            
            // aapt resource value: 0x7f0f0095
            public const int sfpdfviewer_linebackbutton = 2131624085;
            
            // aapt resource value: 0x7f0f0096
            public const int sfpdfviewer_linebutton = 2131624086;
            
            // aapt resource value: 0x7f0f0097
            public const int sfpdfviewer_magentacolorbutton = 2131624087;
            
            // aapt resource value: 0x7f0f0098
            public const int sfpdfviewer_moreoptionsbutton = 2131624088;
            
            // aapt resource value: 0x7f0f0099
            public const int sfpdfviewer_nextlevelbookmarksbutton = 2131624089;
            
            // aapt resource value: 0x7f0f009a
            public const int sfpdfviewer_opacitybutton = 2131624090;
            
            // aapt resource value: 0x7f0f009b
            public const int sfpdfviewer_pagedownbutton = 2131624091;
            
            // aapt resource value: 0x7f0f009c
            public const int sfpdfviewer_pageupbutton = 2131624092;
            
            // aapt resource value: 0x7f0f009d
            public const int sfpdfviewer_passworddialogpassworddialogedittexthint = 2131624093;
            
            // aapt resource value: 0x7f0f009e
            public const int sfpdfviewer_passworddialogviewcancelbutton = 2131624094;
            
            // aapt resource value: 0x7f0f009f
            public const int sfpdfviewer_passworddialogviewcontent = 2131624095;
            
            // aapt resource value: 0x7f0f00a0
            public const int sfpdfviewer_passworddialogviewerrorcontent = 2131624096;
            
            // aapt resource value: 0x7f0f00a1
            public const int sfpdfviewer_passworddialogviewokbutton = 2131624097;
            
            // aapt resource value: 0x7f0f00a2
            public const int sfpdfviewer_passworddialogviewtitle = 2131624098;
            
            // aapt resource value: 0x7f0f00a3
            public const int sfpdfviewer_polygonbutton = 2131624099;
            
            // aapt resource value: 0x7f0f00a4
            public const int sfpdfviewer_previouslevelbookmarksbutton = 2131624100;
            
            // aapt resource value: 0x7f0f00a5
            public const int sfpdfviewer_printbutton = 2131624101;
            
            // aapt resource value: 0x7f0f00a6
            public const int sfpdfviewer_rectanglebackbutton = 2131624102;
            
            // aapt resource value: 0x7f0f00a7
            public const int sfpdfviewer_rectanglebutton = 2131624103;
            
            // aapt resource value: 0x7f0f00a8
            public const int sfpdfviewer_redcolorbutton = 2131624104;
            
            // aapt resource value: 0x7f0f00a9
            public const int sfpdfviewer_redobutton = 2131624105;
            
            // aapt resource value: 0x7f0f00aa
            public const int sfpdfviewer_redoinkbutton = 2131624106;
            
            // aapt resource value: 0x7f0f00ab
            public const int sfpdfviewer_savebutton = 2131624107;
            
            // aapt resource value: 0x7f0f00ac
            public const int sfpdfviewer_searchbackbutton = 2131624108;
            
            // aapt resource value: 0x7f0f00ad
            public const int sfpdfviewer_searchbarplaceholdertext = 2131624109;
            
            // aapt resource value: 0x7f0f00ae
            public const int sfpdfviewer_searchbutton = 2131624110;
            
            // aapt resource value: 0x7f0f00af
            public const int sfpdfviewer_searchnextbutton = 2131624111;
            
            // aapt resource value: 0x7f0f00b0
            public const int sfpdfviewer_searchpreviousbutton = 2131624112;
            
            // aapt resource value: 0x7f0f00b1
            public const int sfpdfviewer_shapesbackbutton = 2131624113;
            
            // aapt resource value: 0x7f0f00b2
            public const int sfpdfviewer_shapesbutton = 2131624114;
            
            // aapt resource value: 0x7f0f00b3
            public const int sfpdfviewer_signaturebutton = 2131624115;
            
            // aapt resource value: 0x7f0f00b4
            public const int sfpdfviewer_signaturepad_cancel = 2131624116;
            
            // aapt resource value: 0x7f0f00b5
            public const int sfpdfviewer_signaturepad_clear = 2131624117;
            
            // aapt resource value: 0x7f0f00b6
            public const int sfpdfviewer_signaturepad_done = 2131624118;
            
            // aapt resource value: 0x7f0f00b7
            public const int sfpdfviewer_singlepagebutton = 2131624119;
            
            // aapt resource value: 0x7f0f00b8
            public const int sfpdfviewer_strikethroughbutton = 2131624120;
            
            // aapt resource value: 0x7f0f00b9
            public const int sfpdfviewer_strikethroughtextbackbutton = 2131624121;
            
            // aapt resource value: 0x7f0f00ba
            public const int sfpdfviewer_textbackbutton = 2131624122;
            
            // aapt resource value: 0x7f0f00bb
            public const int sfpdfviewer_textmarkupsbackbutton = 2131624123;
            
            // aapt resource value: 0x7f0f00bc
            public const int sfpdfviewer_textmarkupsbutton = 2131624124;
            
            // aapt resource value: 0x7f0f00bd
            public const int sfpdfviewer_thicknessbutton = 2131624125;
            
            // aapt resource value: 0x7f0f00be
            public const int sfpdfviewer_thicknessfivebutton = 2131624126;
            
            // aapt resource value: 0x7f0f00bf
            public const int sfpdfviewer_thicknessninebutton = 2131624127;
            
            // aapt resource value: 0x7f0f00c0
            public const int sfpdfviewer_thicknessonebutton = 2131624128;
            
            // aapt resource value: 0x7f0f00c1
            public const int sfpdfviewer_thicknesssevenbutton = 2131624129;
            
            // aapt resource value: 0x7f0f00c2
            public const int sfpdfviewer_thicknesthreebutton = 2131624130;
            
            // aapt resource value: 0x7f0f00c3
            public const int sfpdfviewer_underlinebutton = 2131624131;
            
            // aapt resource value: 0x7f0f00c4
            public const int sfpdfviewer_underlinetextbackbutton = 2131624132;
            
            // aapt resource value: 0x7f0f00c5
            public const int sfpdfviewer_undobutton = 2131624133;
            
            // aapt resource value: 0x7f0f00c6
            public const int sfpdfviewer_undoinkbutton = 2131624134;
            
            // aapt resource value: 0x7f0f00c7
            public const int sfpdfviewer_viewmodebutton = 2131624135;
            
            // aapt resource value: 0x7f0f00c8
            public const int sfpdfviewer_yellowcolorbutton = 2131624136;
            
            // aapt resource value: 0x7f0f00c9
            public const int sharpen = 2131624137;
            
            // aapt resource value: 0x7f0f00ca
            public const int signature_pad_caption_text = 2131624138;
            
            // aapt resource value: 0x7f0f00cb
            public const int signature_pad_clear_label_text = 2131624139;
            
            // aapt resource value: 0x7f0f00cc
            public const int signature_pad_prompt_text = 2131624140;
            
            // aapt resource value: 0x7f0f00cd
            public const int square = 2131624141;
            
            // aapt resource value: 0x7f0f00ce
            public const int status_bar_notification_info_overflow = 2131624142;
            
            // aapt resource value: 0x7f0f00cf
            public const int title = 2131624143;
            
            static String() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
        }
    }
}
#pragma warning restore 1591
