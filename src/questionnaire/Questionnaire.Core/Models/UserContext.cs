/*
 * Holds the signed-in user's profile and display, camera and manager settings as one shared
 * in-memory object, and mirrors them to a single document in a local Couchbase Lite user database.
 * GetUserInfo loads that document into the properties. SetUserInfo rewrites the whole document
 * from a login result. The Save* and Set* methods each change one value in the stored document and
 * in memory. Every method opens its own Database handle and disposes it before returning, so no
 * handle is kept between calls. The password is kept in Xamarin.Essentials SecureStorage rather
 * than in the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Couchbase.Lite;
using Couchbase.Lite.DI;
using Questionnaire.Core.Util;
using Xamarin.Essentials;

namespace Questionnaire.Core.Models {

    /// <summary>
    /// Singleton reached only through Instance. The private constructor leaves all state to the
    /// property initializers until GetUserInfo or SetUserInfo fills it.
    /// </summary>
    public sealed class UserContext : IDisposable
    {
        private static UserContext instance = null;
        private static readonly object padlock = new object();

        UserContext()
        {
        }

        /// <summary>
        /// Lazily creates the single instance. The lock is taken on every read, not just the first,
        /// so concurrent first calls cannot create two instances.
        /// </summary>
        public static UserContext Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new UserContext();
                    }
                    return instance;
                }
            }
        }

        public int InspectorId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsManager { get; set; }
        public bool IsAdmin { get; set; }
        public int GatewayIndex { get; set; }
        public bool CopyToDropbox { get; set; }
        public bool SyncOn { get; set; } = true;
        public string QueueName { get; set; }
        public double TextFontSize { get; set; } = 17;
        public double RowHeight { get; set; } = 24;
        public bool AdjustCameraPortrait { get; set; } = true;
        public bool AdjustCameraPortraitUpsideDown { get; set; } = true;
        public bool AdjustCameraLandscapeLeft { get; set; }
        public bool AdjustCameraLandscapeRight { get; set; }
        public string ManagerEmail { get; set; }
        public string ManagerQueue { get; set; }
        public string ManagerPhone { get; set; }
        /// <summary>
        /// Starts empty. GetGateways adds the default entry the first time it finds the list empty.
        /// </summary>
        public List<Gateway> Gateways { get; set; } = new List<Gateway>();

        /// <summary>
        /// Builds a new configuration on each access. It points the database at the platform
        /// default directory, which is resolved through Couchbase Lite's dependency service, so
        /// every method opens the same file location.
        /// </summary>
        DatabaseConfiguration DbOption {
            get {
                var dbOption = new DatabaseConfiguration();
                dbOption.Directory = Service.GetInstance<IDefaultDirectoryResolver>().DefaultDirectory();
                return dbOption;
            }
        }

        /// <summary>
        /// Updates memory first and then the stored isManager flag. It edits the existing user
        /// document in place, so it relies on SetUserInfo having saved that document before.
        /// </summary>
        public void SetIsManager(bool isManager) {
            IsManager = isManager;
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                using (var doc = userDb.GetDocument(Constants.UserDbDocId)) {
                    var updated = doc.ToMutable();
                    updated.SetBoolean("isManager", IsManager);
                    userDb.Save(updated);
                }
            }
        }

        /// <summary>
        /// Does nothing when the user document does not exist, so the properties keep their current
        /// values. Keys written only by later Save* calls are checked with Contains and fall back
        /// to defaults. For example, a document saved without rowHeight yields
        /// Constants.DefaultRowHeight.
        /// </summary>
        public void GetUserInfo() {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                using (var userDoc = userDb.GetDocument(Constants.UserDbDocId)) {
                    if (userDoc != null) {
                        InspectorId = userDoc.GetInt("inspectorId");
                        Username = userDoc.GetString("username");
                        // Blocks on SecureStorage. The document's password field is used only when
                        // SecureStorage has no "password" entry and returns null.
                        Password = SecureStorage.GetAsync("password").Result ?? userDoc.GetString("password");
                        IsManager = userDoc.GetBoolean("isManager");
                        IsAdmin = userDoc.Contains("isAdmin") ? userDoc.GetBoolean("isAdmin") : false;
                        TextFontSize = userDoc.Contains("textFontSize") ? userDoc.GetDouble("textFontSize") : Constants.DefaultTextFontSize;
                        RowHeight = userDoc.Contains("rowHeight") ? userDoc.GetDouble("rowHeight") : Constants.DefaultRowHeight;
                        AdjustCameraPortrait = userDoc.Contains("adjustCameraPortrait") ? userDoc.GetBoolean("adjustCameraPortrait") : true;
                        AdjustCameraPortraitUpsideDown = userDoc.Contains("adjustCameraPortraitUpsideDown") ? userDoc.GetBoolean("adjustCameraPortraitUpsideDown") : true;
                        AdjustCameraLandscapeLeft = userDoc.Contains("adjustCameraLandscapeLeft") ? userDoc.GetBoolean("adjustCameraLandscapeLeft") : false;
                        AdjustCameraLandscapeRight = userDoc.Contains("adjustCameraLandscapeRight") ? userDoc.GetBoolean("adjustCameraLandscapeRight") : false;
                        ManagerEmail = userDoc.Contains("managerEmail") ? userDoc.GetString("managerEmail") : "";
                        ManagerQueue = userDoc.Contains("managerQueue") ? userDoc.GetString("managerQueue") : "";
                        ManagerPhone = userDoc.Contains("managerPhone") ? userDoc.GetString("managerPhone") : "";
                        // The stored gatewayIndex is not read here; the index restarts at 0 on
                        // each load.
                        GatewayIndex = 0;
                        QueueName = userDoc.Contains("queueName") ? userDoc.GetString("queueName") : "";
                        // SetUserInfo omits queueName when it is empty, so here a missing or blank
                        // value is derived from the username instead.
                        if (string.IsNullOrEmpty(QueueName)) {
                            QueueName = Helpers.GetQueueName(Username);
                        }
                    }
                }
                userDb.Close();
            }
        }

        /// <summary>
        /// Returns whatever Helpers.GetCurrentSignature reads from the user document. The database
        /// handle is closed before the bytes are returned.
        /// </summary>
        public byte[] GetInspectorSignature() {
            byte[] signature = null;
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                signature = Helpers.GetCurrentSignature(userDb, Constants.UserDbDocId);
            }
            return signature;
        }

        public void SaveInspectorSignature(byte[] contents) {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                Helpers.SaveInspectorSignature(userDb, Constants.UserDbDocId, contents);
            }
        }

        /// <summary>
        /// The helper writes to the database first, and the in-memory fields change only
        /// afterwards. If the write throws, memory keeps its old manager details.
        /// </summary>
        public void SaveMyManager(string managerEmail, string managerQueueName, string managerPhone) {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                Helpers.SaveMyManager(userDb, Constants.UserDbDocId, managerEmail, managerQueueName, managerPhone);
            }
            ManagerEmail = managerEmail;
            ManagerQueue = managerQueueName;
            ManagerPhone = managerPhone;
        }

        public void SaveTextFontSize(double textFontSize) {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                Helpers.SaveTextFontSize(userDb, Constants.UserDbDocId, textFontSize);
                TextFontSize = textFontSize;
            }
        }

        public void SaveRowHeight(double rowHeight) {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                Helpers.SaveRowHeight(userDb, Constants.UserDbDocId, rowHeight);
                RowHeight = rowHeight;
            }
        }

        /// <summary>
        /// All four camera-orientation setters follow the same pattern. Each passes its own
        /// document key to one shared helper, then updates the matching property.
        /// </summary>
        public void SaveAdjustCameraPortrait(bool value) {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                Helpers.SaveAdjustCameraOrientation(userDb, Constants.UserDbDocId, "adjustCameraPortrait", value);
                AdjustCameraPortrait = value;
            }
        }

        public void SaveAdjustCameraPortraitUpsideDown(bool value) {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                Helpers.SaveAdjustCameraOrientation(userDb, Constants.UserDbDocId, "adjustCameraPortraitUpsideDown", value);
                AdjustCameraPortraitUpsideDown = value;
            }
        }

        public void SaveAdjustCameraLandscapeRight(bool value) {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                Helpers.SaveAdjustCameraOrientation(userDb, Constants.UserDbDocId, "adjustCameraLandscapeRight", value);
                AdjustCameraLandscapeRight = value;
            }
        }

        public void SaveAdjustCameraLandscapeLeft(bool value) {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                Helpers.SaveAdjustCameraOrientation(userDb, Constants.UserDbDocId, "adjustCameraLandscapeLeft", value);
                AdjustCameraLandscapeLeft = value;
            }
        }

        /// <summary>
        /// Replaces the stored user document with a new one under the same id. Identity fields come
        /// from userInfo. The display, camera and manager fields are written from the current
        /// in-memory values, so whatever was loaded or set earlier carries over.
        /// </summary>
        public void SetUserInfo(UserInfo userInfo) {
            using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption)) {
                InspectorId = userInfo.InspectorId;
                // Lower-cased here, so the username stored and used by Helpers.GetQueueName is
                // always lower case.
                Username = userInfo.Name.ToLower();
                Password = userInfo.Password;
                IsManager = userInfo.IsManager;
                IsAdmin = userInfo.IsAdmin;
                QueueName = userInfo.QueueName;
                GatewayIndex = userInfo.GatewayIndex;

                using (var doc = new MutableDocument(Constants.UserDbDocId)) {
                    doc.SetInt("inspectorId", InspectorId);
                    doc.SetString("username", Username);
                    // The password goes only to SecureStorage and is never set on this document.
                    // Wait() blocks until the secure write finishes.
                    SecureStorage.SetAsync("password", Password).Wait();
                    doc.SetBoolean("isManager", IsManager);
                    doc.SetBoolean("isAdmin", userInfo.IsAdmin);
                    doc.SetInt("gatewayIndex", GatewayIndex);
                    // An empty queue name is left out, so GetUserInfo will later rebuild it from
                    // the username.
                    if (!string.IsNullOrEmpty(userInfo.QueueName)) {
                        doc.SetString("queueName", userInfo.QueueName);
                    }
                    doc.SetDouble("textFontSize", TextFontSize);
                    doc.SetDouble("rowHeight", RowHeight);
                    doc.SetBoolean("adjustCameraPortrait", AdjustCameraPortrait);
                    doc.SetBoolean("adjustCameraPortraitUpsideDown", AdjustCameraPortraitUpsideDown);
                    doc.SetBoolean("adjustCameraLandscapeLeft", AdjustCameraLandscapeLeft);
                    doc.SetBoolean("adjustCameraLandscapeRight", AdjustCameraLandscapeRight);
                    doc.SetString("managerEmail", ManagerEmail);
                    doc.SetString("managerQueue", ManagerQueue);
                    doc.SetString("managerPhone", ManagerPhone);
                    userDb.Save(doc);
                }
                userDb.Close();
            }
        }

		/// <summary>
		/// Sets the in-memory index before touching the database. It edits the existing document in
		/// place, so it depends on SetUserInfo having created that document.
		/// </summary>
		public void SetCurrentGateway(int index) {
			GatewayIndex = index;
			using (var userDb = new Database(Constants.UserInfoDatabaseName, DbOption))
			{
				using (var userDoc = userDb.GetDocument(Constants.UserDbDocId))
				{
					var mutableDoc = userDoc.ToMutable();
					mutableDoc.SetInt("gatewayIndex", index);
					userDb.Save(mutableDoc);
				}
				userDb.Close();
			}
		}

		/// <summary>
		/// Makes sure at least one gateway exists and that GatewayIndex points inside the list. For
		/// example, with only the default "Primary" entry, a GatewayIndex of 2 exceeds Count - 1 =
		/// 0 and is reset to 0.
		/// </summary>
		public void GetGateways(Database docDb) {
            if (Gateways.Count == 0) {
                Gateways.Add(new Gateway { Name = "Primary", SyncUrl = Constants.DefaultSyncUrl });
            }
            if (GatewayIndex > Gateways.Count - 1) {
                GatewayIndex = 0; 
            }
        }

        /// <summary>
        /// Only the gateway list is released. The singleton stays in place and its other properties
        /// keep their values.
        /// </summary>
        public void Dispose() {
            Gateways = null;
        }
    }

    /// <summary>
    /// Plain data holder for a sync endpoint. The default entry created by GetGateways leaves Index
    /// at 0.
    /// </summary>
    public class Gateway {

        public int Index {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        public string SyncUrl {
            get;
            set;
        }
	}
}
