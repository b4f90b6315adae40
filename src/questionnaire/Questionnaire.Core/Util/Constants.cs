/*
 * Collects the app's server addresses, storage names, Couchbase Lite document prefixes and types,
 * status strings, property names, prebuilt query expressions, select results and layout sizes. The
 * static readonly settings are read once, when the class is first used, through Setting. Changing
 * an environment variable afterwards has no effect on values already read.
 */
using System;
using System.IO;
using Couchbase.Lite.Query;

namespace Questionnaire.Core.Util
{
    // Names, document types, query expressions and settings shared by the app.
    // Every URL, connection string and folder comes from an environment variable with a loopback default.
    public static class Constants
    {
        // Settings
        public static readonly string OfficeUrl = Setting("ONYX_OFFICE_URL", "http://127.0.0.1:5080").TrimEnd('/');
        /// <summary>
        /// Relies on OfficeUrl having had its trailing slashes trimmed, so joining never yields a
        /// double slash before api.
        /// </summary>
        public static readonly string MobileSignInUrl = OfficeUrl + "/api/mobile/signin";
        /// <summary>
        /// Ends in a slash, so the action names below append directly to it.
        /// </summary>
        public static readonly string InspectionPrefixUrl = OfficeUrl + "/api/inspection/";
        /// <summary>
        /// Static initialisers run in text order, so OfficeUrl and InspectionPrefixUrl are already
        /// set when these concatenations run; moved below them, a prefix would still be null and
        /// concatenate as nothing.
        /// </summary>
        public static readonly string FixSamlingGrpUrl = InspectionPrefixUrl + "FixSamplingGroup";
        public static readonly string RequestNewReportUrl = InspectionPrefixUrl + "RequestNewReport";
        public static readonly string DefaultSyncUrl = Setting("ONYX_SYNC_URL", "ws://127.0.0.1:4984/onyx");
        public static readonly string BackupSyncUrl = Setting("ONYX_BACKUP_SYNC_URL", "ws://127.0.0.1:4985/onyx");
        /// <summary>
        /// The default selects the local storage emulator in the Azure SDKs' connection-string
        /// syntax.
        /// </summary>
        public static readonly string AzureQueueConnectionStringV2 = Setting("AZURE_STORAGE_CONNECTION_STRING", "UseDevelopmentStorage=true");
        public static readonly string SmtpServer = Setting("ONYX_SMTP_HOST", "127.0.0.1");
        /// <summary>
        /// Parsed during class initialisation; a non-numeric ONYX_SMTP_PORT makes int.Parse throw,
        /// which surfaces as a TypeInitializationException on use of Constants.
        /// </summary>
        public static readonly int SmtpPort = int.Parse(Setting("ONYX_SMTP_PORT", "2525"));
        public static readonly string SmtpUser = Setting("ONYX_SMTP_USER", "");
        public static readonly string SmtpUserPassword = Setting("ONYX_SMTP_PASSWORD", "");
        public static readonly string EmailSender = Setting("ONYX_EMAIL_SENDER", "onyx-mobile@localhost");
        public static readonly string TwilioAccountSid = Setting("TWILIO_ACCOUNT_SID", "");
        public static readonly string TwilioAuthToken = Setting("TWILIO_AUTH_TOKEN", "");
        public static readonly string TwilioFromPhone = Setting("TWILIO_FROM_PHONE", "");
        public static readonly string DropboxPath = Setting("ONYX_DROPBOX_PATH", "/Onyx");
        /// <summary>
        /// Fixed names rather than environment settings: the blob container and queue used for
        /// inspections.
        /// </summary>
        public const string AzureInspectionContainer = "inspections";
        public const string TaskRunnerInspectionQueue = "taskrunner-inspections";
        public const string AzureStorage = "AzureStorage";

        // Databases and documents
        public const string UserInfoDatabaseName = "userinfo";
        public const string UserDbDocId = "userinfo";
        public const string DocDatabaseName = "questionnaire";
        /// <summary>
        /// Holds the same name as DocDatabaseName.
        /// </summary>
        public const string DocGatewayDatabaseName = "questionnaire";
        public const string DocPrefix = "qqi_";
        public const string AttachmentDocPrefix = "att_";
        public const string MonitorDocPrefix = "mon_";
        public const string ErrorDocPrefix = "err_";
        public const string GatewayDocPrefix = "gw_";
        public const string DocMasterData = "masterdata";
        public const string DocInspectors = "inspectors";
        public const string DocMaintenance = "maintenance";

        // Document types
        public const string QuestionnaireType = "questionnaire";
        public const string MonitorType = "monitor";
        public const string MaintenanceType = "maintenance";
        public const string QuestionnaireMaintType = "questionnaireMaint";
        public const string InspectorType = "inspectors";

        // Statuses and inspector categories
        public const string Received = "Received";
        public const string Reviewed = "Reviewed";
        public const string Canceled = "Canceled";
        /// <summary>
        /// Contains a space, so comparisons with stored status values must use exactly this text.
        /// </summary>
        public const string InProgress = "In Progress";
        public const string Transfer = "Transfer";
        public const string InspectorNew = "New";
        public const string InspectorTraining = "Training";

        // Property names and expressions
        public const string DateScheduled = "dateScheduled";
        public const string FilesProperty = "files";
        public const string QuestionsProperty = "questions";
        public const string IncompleteProperty = "incomplete";
        public const string NAProperty = "na";
        public const string InspectionFailedProperty = "inspectionFailed";
        public const string MandatoryProperty = "mandatory";
        public const string RequireAttachmentProperty = "requireAttachment";
        public const string RequiredSTOProperty = "requiredSTO";
        public const string ShowOnSubmitViewProperty = "showOnSubmitView";
        public const string QQ_IdProperty = "qq_Id";
        public const string Qsi_IdProperty = "qsi_Id";
        /// <summary>
        /// Prebuilt Couchbase Lite expressions for document properties, for use in query clauses
        /// without repeating the property-name strings.
        /// </summary>
        public static readonly IExpression TypeProperty = Expression.Property("type");
        public static readonly IExpression Qqi_IdProperty = Expression.Property("qqi_Id");
        public static readonly IExpression StatusProperty = Expression.Property("status");
        public static readonly IExpression RecipeIdProperty = Expression.Property("recipeId");
        public static readonly IExpression ShowAlwaysProperty = Expression.Property("showAlways");
        public static readonly IExpression DateMarkedArchivedProperty = Expression.Property("dateMarkedArchived");

        // Select results
        public static readonly ISelectResult DocIdResult = SelectResult.Expression(Meta.ID);
        public static readonly ISelectResult Qqi_IdResult = SelectResult.Property("qqi_Id");
        public static readonly ISelectResult StatusResult = SelectResult.Property("status");
        public static readonly ISelectResult DateScheduledResult = SelectResult.Property("dateScheduled");
        public static readonly ISelectResult RecipeIdResult = SelectResult.Property("recipeId");
        public static readonly ISelectResult IKeyResult = SelectResult.Property("iKey");
        /// <summary>
        /// Selects the stored property "name", so the result column is keyed name, not by this
        /// field's name.
        /// </summary>
        public static readonly ISelectResult ProjectNameResult = SelectResult.Property("name");
        public static readonly ISelectResult InspectionStatusResult = SelectResult.Property("inspectionStatus");
        public static readonly ISelectResult SwapQqi_IdResult = SelectResult.Property("swapQqi_Id");
        public static readonly ISelectResult CompletedResult = SelectResult.Property("completed");
        public static readonly ISelectResult SubmitCountResult = SelectResult.Property("submitCount");
        public static readonly ISelectResult ManagerReceivedResult = SelectResult.Property("managerReceived");
        public static readonly ISelectResult VerifyInspectionReceivedResult = SelectResult.Property("verifyInspectionReceived");
        public static readonly ISelectResult CallITBeforeSubmitResult = SelectResult.Property("callITBeforeSubmit");
        public static readonly ISelectResult QuestionResult = SelectResult.Property("questions");
        public static readonly ISelectResult SectionResult = SelectResult.Property("sections");
        public static readonly ISelectResult InspectorsResult = SelectResult.Property("inspectors");
        public static readonly ISelectResult InspectorCategoryResult = SelectResult.Property("inspectorCategory");
        public static readonly ISelectResult SendToManagerResult = SelectResult.Property("sendToManager");

        // Limits and sizes
        public static readonly string[] ArrayDelimiter = { "||" };
        public const int MaxMessages = 32;
        public const int MaxImagesPerQuestion = 10;
        public const int MaxIncompleteQuestions = 20;
        public const int ImageMinLength = 1024;
        public const int PdfImageMinLength = 800;
        public const int DaysToKeepDoc = 30;
        /// <summary>
        /// 30000 ms is 30 seconds.
        /// </summary>
        public const int LoginTimeOutInMSec = 30000;
        public const long NRISectionInstanceId = 0;
        public const double DefaultTextFontSize = 17;
        public const double DefaultRowHeight = 24;
        public const int ListViewColumnsPortrait = 2;
        public const double MainMenuWidth = 260;
        public const double MainMenuHeight = 560;
        public const double ItemHoldingMenuWidth = 260;
        public const double ItemHoldingMenuHeight = 420;
        public const double MenuButtonHeight = 40;
        public const double MenuButtonFontSize = 16;
        public const double MenuLabelFontSize = 14;

        /// <summary>
        /// Treats an empty variable like a missing one, so a variable set to empty falls back to
        /// the default.
        /// </summary>
        static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
