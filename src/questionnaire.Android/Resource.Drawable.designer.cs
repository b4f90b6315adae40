#pragma warning disable 1591

namespace questionnaire.Droid {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource {
        
        public class Drawable {
            
            public const int abc_ab_share_pack_mtrl_alpha = 2131165190;
            
            public const int abc_action_bar_item_background_material = 2131165191;
            
            public const int abc_btn_borderless_material = 2131165192;
            
            public const int abc_btn_check_material = 2131165193;
            
            public const int abc_btn_check_material_anim = 2131165194;
            
            public const int abc_btn_check_to_on_mtrl_000 = 2131165195;
            
            public const int abc_btn_check_to_on_mtrl_015 = 2131165196;
            
            public const int abc_btn_colored_material = 2131165197;
            
            public const int abc_btn_default_mtrl_shape = 2131165198;
            
            public const int abc_btn_radio_material = 2131165199;
            
            public const int abc_btn_radio_material_anim = 2131165200;
            
            public const int abc_btn_radio_to_on_mtrl_000 = 2131165201;
            
            public const int abc_btn_radio_to_on_mtrl_015 = 2131165202;
            
            public const int abc_btn_switch_to_on_mtrl_00001 = 2131165203;
            
            public const int abc_btn_switch_to_on_mtrl_00012 = 2131165204;
            
            public const int abc_cab_background_internal_bg = 2131165205;
            
            public const int abc_cab_background_top_material = 2131165206;
            
            public const int abc_cab_background_top_mtrl_alpha = 2131165207;
            
            public const int abc_control_background_material = 2131165208;
            
            public const int abc_dialog_material_background = 2131165209;
            
            public const int abc_edit_text_material = 2131165210;
            
            public const int abc_ic_ab_back_material = 2131165211;
            
            public const int abc_ic_arrow_drop_right_black_24dp = 2131165212;
            
            public const int abc_ic_clear_material = 2131165213;
            
            public const int abc_ic_commit_search_api_mtrl_alpha = 2131165214;
            
            public const int abc_ic_go_search_api_material = 2131165215;
            
            public const int abc_ic_menu_copy_mtrl_am_alpha = 2131165216;
            
            public const int abc_ic_menu_cut_mtrl_alpha = 2131165217;
            
            public const int abc_ic_menu_overflow_material = 2131165218;
            
            public const int abc_ic_menu_paste_mtrl_am_alpha = 2131165219;
            
            public const int abc_ic_menu_selectall_mtrl_alpha = 2131165220;
            
            public const int abc_ic_menu_share_mtrl_alpha = 2131165221;
            
            public const int abc_ic_search_api_material = 2131165222;
            
            public const int abc_ic_star_black_16dp = 2131165223;
            
            public const int abc_ic_star_black_36dp = 2131165224;
            
            public const int abc_ic_star_black_48dp = 2131165225;
            
            public const int abc_ic_star_half_black_16dp = 2131165226;
            
            public const int abc_ic_star_half_black_36dp = 2131165227;
            
            public const int abc_ic_star_half_black_48dp = 2131165228;
            
            public const int abc_ic_voice_search_api_material = 2131165229;
            
            public const int abc_item_background_holo_dark = 2131165230;
            
            public const int abc_item_background_holo_light = 2131165231;
            
            public const int abc_list_divider_material = 2131165232;
            
            public const int abc_list_divider_mtrl_alpha = 2131165233;
            
            public const int abc_list_focused_holo = 2131165234;
            
            public const int abc_list_longpressed_holo = 2131165235;
            
            public const int abc_list_pressed_holo_dark = 2131165236;
            
            public const int abc_list_pressed_holo_light = 2131165237;
            
            public const int abc_list_selector_background_transition_holo_dark = 2131165238;
            
            public const int abc_list_selector_background_transition_holo_light = 2131165239;
            
            public const int abc_list_selector_disabled_holo_dark = 2131165240;
            
            public const int abc_list_selector_disabled_holo_light = 2131165241;
            
            public const int abc_list_selector_holo_dark = 2131165242;
            
            public const int abc_list_selector_holo_light = 2131165243;
            
            public const int abc_menu_hardkey_panel_mtrl_mult = 2131165244;
            
            public const int abc_popup_background_mtrl_mult = 2131165245;
            
            public const int abc_ratingbar_indicator_material = 2131165246;
            
            public const int abc_ratingbar_material = 2131165247;
            
            public const int abc_ratingbar_small_material = 2131165248;
            
            public const int abc_scrubber_control_off_mtrl_alpha = 2131165249;
            
            public const int abc_scrubber_control_to_pressed_mtrl_000 = 2131165250;
            
            public const int abc_scrubber_control_to_pressed_mtrl_005 = 2131165251;
            
            public const int abc_scrubber_primary_mtrl_alpha = 2131165252;
            
            public const int abc_scrubber_track_mtrl_alpha = 2131165253;
            
            public const int abc_seekbar_thumb_material = 2131165254;
            
            public const int abc_seekbar_tick_mark_material = 2131165255;
            
            public const int abc_seekbar_track_material = 2131165256;
            
            public const int abc_spinner_mtrl_am_alpha = 2131165257;
            
            public const int abc_spinner_textfield_background_material = 2131165258;
            
            public const int abc_switch_thumb_material = 2131165259;
            
            public const int abc_switch_track_mtrl_alpha = 2131165260;
            
            public const int abc_tab_indicator_material = 2131165261;
            
            public const int abc_tab_indicator_mtrl_alpha = 2131165262;
            
            public const int abc_text_cursor_material = 2131165263;
            
            public const int abc_text_select_handle_left_mtrl_dark = 2131165264;
            
            public const int abc_text_select_handle_left_mtrl_light = 2131165265;
            
            public const int abc_text_select_handle_middle_mtrl_dark = 2131165266;
            
            public const int abc_text_select_handle_middle_mtrl_light = 2131165267;
            
            public const int abc_text_select_handle_right_mtrl_dark = 2131165268;
            
            public const int abc_text_select_handle_right_mtrl_light = 2131165269;
            
            public const int abc_textfield_activated_mtrl_alpha = 2131165270;
            
            public const int abc_textfield_default_mtrl_alpha = 2131165271;
            
            public const int abc_textfield_search_activated_mtrl_alpha = 2131165272;
            
            public const int abc_textfield_search_default_mtrl_alpha = 2131165273;
            
            public const int abc_textfield_search_material = 2131165274;
            
            public const int abc_vector_test = 2131165275;
            
            public const int AlertViewDialogBottomLine = 2131165276;
            
            public const int Annotation = 2131165277;
            
            public const int Avatar1 = 2131165278;
            
            public const int Avatar10 = 2131165279;
            
            public const int Avatar11 = 2131165280;
            
            public const int Avatar12 = 2131165281;
            
            public const int Avatar13 = 2131165282;
            
            public const int Avatar14 = 2131165283;
            
            public const int Avatar15 = 2131165284;
            
            public const int Avatar16 = 2131165285;
            
            public const int Avatar17 = 2131165286;
            
            public const int Avatar18 = 2131165287;
            
            public const int Avatar19 = 2131165288;
            
            public const int Avatar2 = 2131165289;
            
            public const int Avatar20 = 2131165290;
            
            public const int Avatar21 = 2131165291;
            
            public const int Avatar22 = 2131165292;
            
            public const int Avatar23 = 2131165293;
            
            public const int Avatar24 = 2131165294;
            
            public const int Avatar25 = 2131165295;
            
            public const int Avatar26 = 2131165296;
            
            public const int Avatar27 = 2131165297;
            
            public const int Avatar28 = 2131165298;
            
            public const int Avatar29 = 2131165299;
            
            public const int Avatar3 = 2131165300;
            
            public const int Avatar30 = 2131165301;
            
            public const int Avatar4 = 2131165302;
            
            public const int Avatar5 = 2131165303;
            
            public const int Avatar6 = 2131165304;
            
            public const int Avatar7 = 2131165305;
            
            public const int Avatar8 = 2131165306;
            
            public const int Avatar9 = 2131165307;
            
            public const int avd_hide_password = 2131165308;
            
            public const int avd_show_password = 2131165309;
            
            public const int bluehand = 2131165310;
            
            public const int Bookmark = 2131165311;
            
            public const int border_layout = 2131165312;
            
            public const int btn_checkbox = 2131165313;
            
            public const int btn_checkbox_checked = 2131165314;
            
            public const int btn_checkbox_checked_mtrl = 2131165315;
            
            public const int btn_checkbox_checked_to_indeterminate_animation = 2131165316;
            
            public const int btn_checkbox_checked_to_unchecked_animation = 2131165317;
            
            public const int btn_checkbox_checked_to_unchecked_mtrl_animation = 2131165318;
            
            public const int btn_checkbox_indeterminate = 2131165319;
            
            public const int btn_checkbox_indeterminate_to_checked_animation = 2131165320;
            
            public const int btn_checkbox_indeterminate_to_unchecked_animation = 2131165321;
            
            public const int btn_checkbox_unchecked = 2131165322;
            
            public const int btn_checkbox_unchecked_mtrl = 2131165323;
            
            public const int btn_checkbox_unchecked_to_checked_animation = 2131165324;
            
            public const int btn_checkbox_unchecked_to_checked_mtrl_animation = 2131165325;
            
            public const int btn_checkbox_unchecked_to_indeterminate_animation = 2131165326;
            
            public const int btn_radio_off_mtrl = 2131165327;
            
            public const int btn_radio_off_to_on_mtrl_animation = 2131165328;
            
            public const int btn_radio_on_mtrl = 2131165329;
            
            public const int btn_radio_on_to_off_mtrl_animation = 2131165330;
            
            public const int camera = 2131165331;
            
            public const int cameradefault = 2131165332;
            
            public const int cameraflash = 2131165333;
            
            public const int cameragreen = 2131165334;
            
            public const int camerared = 2131165335;
            
            public const int canvas = 2131165336;
            
            public const int Canvas6by5 = 2131165337;
            
            public const int canvasblack = 2131165338;
            
            public const int canvasgreen = 2131165339;
            
            public const int CanvasItem1by1 = 2131165340;
            
            public const int CheckableMaterialColor = 2131165341;
            
            public const int @checked = 2131165342;
            
            public const int clear = 2131165343;
            
            public const int clear_button_icon = 2131165344;
            
            public const int collapse = 2131165345;
            
            public const int custom_thumb = 2131165346;
            
            public const int dashed_border = 2131165347;
            
            public const int DataFormGroupCollapse = 2131165348;
            
            public const int DataFormGroupExpander = 2131165349;
            
            public const int delete = 2131165350;
            
            public const int deletepage = 2131165351;
            
            public const int design_bottom_navigation_item_background = 2131165352;
            
            public const int design_fab_background = 2131165353;
            
            public const int design_ic_visibility = 2131165354;
            
            public const int design_ic_visibility_off = 2131165355;
            
            public const int design_password_eye = 2131165356;
            
            public const int design_snackbar_background = 2131165357;
            
            public const int DownButton = 2131165358;
            
            public const int dpisicon = 2131165359;
            
            public const int DPISLOGO = 2131165360;
            
            public const int dropdown = 2131165361;
            
            public const int dropdownbuttonimage = 2131165362;
            
            public const int edit = 2131165363;
            
            public const int edit_text_style = 2131165364;
            
            public const int editTextBackground = 2131165365;
            
            public const int editTextPageCount = 2131165366;
            
            public const int expand = 2131165367;
            
            public const int failed = 2131165368;
            
            public const int faileddefault = 2131165369;
            
            public const int failedorange = 2131165370;
            
            public const int FailedReason = 2131165371;
            
            public const int failedred = 2131165372;
            
            public const int FormFieldCheckbox = 2131165373;
            
            public const int FormFieldCheckbox_Checked = 2131165374;
            
            public const int FormFieldCheckbox_UnChecked = 2131165375;
            
            public const int formfieldradiobuttonstyle = 2131165376;
            
            public const int formfieldtextboxcursorcolor = 2131165377;
            
            public const int getorigform = 2131165378;
            
            public const int hamburgerblack = 2131165379;
            
            public const int hamburgerwhite = 2131165380;
            
            public const int househirez20x20 = 2131165381;
            
            public const int househirez60x60 = 2131165382;
            
            public const int ic_calendar_black_24dp = 2131165383;
            
            public const int ic_clear_black_24dp = 2131165384;
            
            public const int ic_edit_black_24dp = 2131165385;
            
            public const int ic_errorstatus = 2131165386;
            
            public const int ic_keyboard_arrow_left_black_24dp = 2131165387;
            
            public const int ic_keyboard_arrow_right_black_24dp = 2131165388;
            
            public const int ic_menu_arrow_down_black_24dp = 2131165389;
            
            public const int ic_menu_arrow_up_black_24dp = 2131165390;
            
            public const int ic_mtrl_checked_circle = 2131165391;
            
            public const int ic_mtrl_chip_checked_black = 2131165392;
            
            public const int ic_mtrl_chip_checked_circle = 2131165393;
            
            public const int ic_mtrl_chip_close_circle = 2131165394;
            
            public const int ic_successstatus = 2131165395;
            
            public const int inputlayout_togglecollapseicon = 2131165397;
            
            public const int inputlayout_togglevisibleicon = 2131165398;
            
            public const int input_layout_drop_down_icon = 2131165396;
            
            public const int insertpage = 2131165399;
            
            public const int InspectionAppTitle = 2131165400;
            
            public const int LaunchScreen = 2131165401;
            
            public const int layoutBorder = 2131165402;
            
            public const int menu = 2131165403;
            
            public const int More = 2131165404;
            
            public const int mtrl_dialog_background = 2131165405;
            
            public const int mtrl_dropdown_arrow = 2131165406;
            
            public const int mtrl_ic_arrow_drop_down = 2131165407;
            
            public const int mtrl_ic_arrow_drop_up = 2131165408;
            
            public const int mtrl_ic_cancel = 2131165409;
            
            public const int mtrl_ic_error = 2131165410;
            
            public const int mtrl_popupmenu_background = 2131165411;
            
            public const int mtrl_popupmenu_background_dark = 2131165412;
            
            public const int mtrl_tabs_default_indicator = 2131165413;
            
            public const int NA = 2131165414;
            
            public const int nafilled = 2131165415;
            
            public const int naunfilled = 2131165416;
            
            public const int navigation_empty_icon = 2131165417;
            
            public const int notedefault = 2131165418;
            
            public const int notegreen = 2131165419;
            
            public const int notification_action_background = 2131165420;
            
            public const int notification_bg = 2131165421;
            
            public const int notification_bg_low = 2131165422;
            
            public const int notification_bg_low_normal = 2131165423;
            
            public const int notification_bg_low_pressed = 2131165424;
            
            public const int notification_bg_normal = 2131165425;
            
            public const int notification_bg_normal_pressed = 2131165426;
            
            public const int notification_icon_background = 2131165427;
            
            public const int notification_template_icon_bg = 2131165428;
            
            public const int notification_template_icon_low_bg = 2131165429;
            
            public const int notification_tile_bg = 2131165430;
            
            public const int notify_panel_notification_icon_bg = 2131165431;
            
            public const int PasswordAlertDialogBottomLine = 2131165432;
            
            public const int PasswordAlertDialogCursorStyle = 2131165433;
            
            public const int pdf = 2131165434;
            
            public const int pencil = 2131165435;
            
            public const int popup_forms_android_close_icon = 2131165436;
            
            public const int popup_forms_android_shadow = 2131165437;
            
            public const int popup_forms_dark_theme_close_icon = 2131165438;
            
            public const int popup_forms_light_theme_close_icon = 2131165439;
            
            public const int refresh = 2131165440;
            
            public const int @required = 2131165441;
            
            public const int requiredgreen = 2131165442;
            
            public const int roundCornerButton = 2131165443;
            
            public const int roundedbg = 2131165444;
            
            public const int roundedbgdark = 2131165445;
            
            public const int save = 2131165446;
            
            public const int savebutton = 2131165447;
            
            public const int Search = 2131165448;
            
            public const int Separator = 2131165449;
            
            public const int sfclosebutton = 2131165450;
            
            public const int sfprogressbar_determinate_linear = 2131165451;
            
            public const int sfprogressbar_indeterminate_circular = 2131165452;
            
            public const int sfprogressbar_indeterminate_linear = 2131165453;
            
            public const int signature_pad_background = 2131165454;
            
            public const int SignaturePadBottomCorner = 2131165455;
            
            public const int SignaturepadRoundedCorners = 2131165456;
            
            public const int SignaturePadTopCorner = 2131165457;
            
            public const int styleinfo = 2131165458;
            
            public const int tababout = 2131165459;
            
            public const int test_custom_background = 2131165460;
            
            public const int text = 2131165461;
            
            public const int text_color_button = 2131165462;
            
            public const int toolbaritem_background = 2131165463;
            
            public const int toolbaritem_pressed = 2131165464;
            
            public const int tooltip_frame_dark = 2131165465;
            
            public const int tooltip_frame_light = 2131165466;
            
            public const int trashcan = 2131165467;
            
            public const int @unchecked = 2131165468;
            
            public const int undo_redo_background = 2131165469;
            
            public const int undoButton = 2131165470;
            
            public const int UpButton = 2131165471;
            
            public const int uploadimg = 2131165472;
            
            public const int Viewmode = 2131165473;
            
            public const int whitehand = 2131165474;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
    }
}
#pragma warning restore 1591
