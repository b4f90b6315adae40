/*
 * Builds list rows for inspection (questionnaire) documents held in a Couchbase Lite database and
 * manages the test-lot state of inspections that share a sampling group. GetProjectItems runs the
 * query chosen by SearchQuery and hands each row to AssignProjectCellModel, passing a running sort
 * value from one call to the next so that a group header appears only where that value changes.
 * The sampling methods find each group member by Constants.DocPrefix plus its id and read or write
 * its testLotOrder, where 1 marks the first test lot and 2 or more mark later ones. Auto pass,
 * auto fail and next-sample check those values before they mark questions N/A or copy failed
 * answers from the first sample. Two async methods post the current user's name and password as
 * JSON to remote endpoints, and the class keeps no instance state of its own.
 */
#nullable enable

namespace Questionnaire.Core.Models
{
    using System;
    using System.Threading.Tasks;
    using Util;

    using Couchbase.Lite;
    using System.Collections.Generic;
    using System.Linq;
    using Couchbase.Lite.Query;
    using System.Net.Http;
    using Newtonsoft.Json;

    public sealed class ProjectModel : IDisposable
    {
        #region Methods
        /// <summary>
        /// Every branch keeps only questionnaire documents with no archive date. Completed mode
        /// keeps status "Reviewed" and sorts by the session's sort property, then by date
        /// scheduled. The other mode keeps anything not yet reviewed plus documents flagged
        /// showAlways. When the sort key is dateScheduled it also selects that column and sorts
        /// once, because the sort key and the tie-breaker would be the same property.
        /// </summary>
        private IOrderBy SearchQuery(CouchbaseContext session, bool completedInspections)
        {
            IOrderBy retQuery = null;
            if (completedInspections == true)
            {
                retQuery = QueryBuilder.Select(Constants.DocIdResult)
                   .From(DataSource.Database(session.DocDatabase))
                               .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                                .And(Constants.DateMarkedArchivedProperty.IsNullOrMissing())
                                .And(Constants.StatusProperty.EqualTo(Expression.String("Reviewed"))))
                               .OrderBy(Ordering.Property(session.InspectionsSortBy).Ascending(), Ordering.Property(Constants.DateScheduled).Ascending());
            }
            else
            {
                if (session.InspectionsSortBy == "dateScheduled")
                {
                    retQuery = QueryBuilder.Select(Constants.DocIdResult, Constants.DateScheduledResult)
                          .From(DataSource.Database(session.DocDatabase))
                                  .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                                   .And(Constants.DateMarkedArchivedProperty.IsNullOrMissing())
                                   .And(Constants.StatusProperty.NotEqualTo(Expression.String("Reviewed")).Or(Constants.ShowAlwaysProperty.EqualTo(Expression.Boolean(true)))))
                                  .OrderBy(Ordering.Property(Constants.DateScheduled).Ascending());
                }
                else
                {
                    retQuery = QueryBuilder.Select(Constants.DocIdResult)
                          .From(DataSource.Database(session.DocDatabase))
                                  .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                                   .And(Constants.DateMarkedArchivedProperty.IsNullOrMissing())
                                   .And(Constants.StatusProperty.NotEqualTo(Expression.String("Reviewed")).Or(Constants.ShowAlwaysProperty.EqualTo(Expression.Boolean(true)))))
                                  .OrderBy(Ordering.Property(session.InspectionsSortBy).Ascending(), Ordering.Property(Constants.DateScheduled).Ascending());
                }
            }
            return retQuery;
        }

        /// <summary>
        /// Gets the project items.
        /// </summary>
        /// <param name="completedInspections">Get completed inspections flag.</param>
        /// <returns>Return all project items.</returns>
        public IEnumerable<ProjectListCellModel> GetProjectItems(CouchbaseContext session, bool completedInspections)
        {
            // Seeds the header comparison so the first row's sort value normally differs and gets
            // a header. An empty sort value still gets no header, because of the empty check in
            // AssignProjectCellModel.
            var lastValueForSorting = "zzzzz";
            var query = SearchQuery(session, completedInspections);
            // The method is an iterator, so the query runs only when enumeration starts; ToList
            // then reads every row up front before any cell model is built.
            var projects = query.Execute().ToList();
            foreach (var row in projects)
            {
                var project = new ProjectListCellModel();
                // If reading a document throws, the row is still yielded with whatever fields were
                // set before the failure. The running sort value keeps its previous value, because
                // it is reassigned only when the call returns.
                try
                {
                    lastValueForSorting = AssignProjectCellModel(session, row.GetString("id"), project, lastValueForSorting);
                }
                catch (Exception)
                {
                }
                yield return project;
            }
        }

        /// <summary>
        /// Converts sampling groups from a pipe delimited string to an array.
        /// </summary>
        public List<long> ToSamplingGrpArray(string strSamplingGrp)
        {
            var ret = new List<long>();

            // Empty tokens are skipped, so "12|34|" gives [12, 34] and an empty string gives an
            // empty list. A non-numeric token makes long.Parse throw, and null input throws on
            // Split.
            var tokens = strSamplingGrp.Split("|");
            foreach (var token in tokens)
            {
                if (!string.IsNullOrEmpty(token))
                {
                    ret.Add(long.Parse(token));
                }
            }
            return ret;
        }

        /// <summary>
        /// Parses the failed-question ids with the same pipe-delimited rules as ToSamplingGrpArray:
        /// empty tokens are dropped and non-numeric tokens throw.
        /// </summary>
        public List<long> FailedInspQuestionsArray(string strFailedInspQuestions)
        {
            var ret = new List<long>();

            var tokens = strFailedInspQuestions.Split("|");
            foreach (var token in tokens)
            {
                if (!string.IsNullOrEmpty(token))
                {
                    ret.Add(long.Parse(token));
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Assigns the project cell model.
        /// </summary>
        /// <returns>The project cell model.</returns>
        private string AssignProjectCellModel(CouchbaseContext session, string docId, ProjectListCellModel project, string lastValueForSorting)
        {
            // Copies one document into the cell model and returns the updated running sort value
            // for the caller to pass with the next row. Optional keys are guarded with Contains
            // and fall back to 0, "", false or the defaults shown. Keys read without a check, such
            // as qqi_Id, taskRunnerId, status and complete, take the getter's default when absent.
            using (var doc = session.DocDatabase.GetDocument(docId))
            {
                project.ProjectDocId = docId;
                project.Qqi_Id = doc.GetLong("qqi_Id");
                string strFailedInspQuestions = doc.Contains("failedInspQuestions") ? doc.GetString("failedInspQuestions") : "";
                project.FailedInspQuestions = FailedInspQuestionsArray(strFailedInspQuestions);
                project.SamplingGrpId = doc.Contains("samplingGrpId") ? doc.GetLong("samplingGrpId") : 0;
                project.IKey = doc.Contains("iKey") ? doc.GetLong("iKey") : 0;
                project.SwapQqi_Id = doc.Contains("swapQqi_Id") ? doc.GetLong("swapQqi_Id") : 0;
                project.RecipeId = doc.Contains("recipeId") ? doc.GetLong("recipeId") : 0;
                project.TestLotOrder = doc.Contains("testLotOrder") ? doc.GetInt("testLotOrder") : 0;
                // A missing maxTestLots means three test lots are allowed; SetNextSampleInspection
                // and IsSampleInspectionPassed compare against this limit.
                project.MaxTestLots = doc.Contains("maxTestLots") ? doc.GetInt("maxTestLots") : 3;
                string strSamplingGrp = doc.Contains("samplingGrp") ? doc.GetString("samplingGrp") : "";
                project.SamplingGrp = ToSamplingGrpArray(strSamplingGrp);

                if (doc.Contains(Constants.DateScheduled))
                {
                    string dateScheduled = doc.GetString(Constants.DateScheduled);
                    // DateTime.Parse uses the current culture, and a string it cannot parse
                    // throws; GetProjectItems catches that and yields the partly filled row.
                    project.DateScheduled = DateTime.Parse(dateScheduled);
                }
                else
                {
                    project.DateScheduled = DateTime.MinValue;
                }
                // A missing or empty inspectionStarted leaves the default DateTimeOffset, which
                // marks the inspection as not started.
                if (string.IsNullOrEmpty(doc.GetString("inspectionStarted")))
                {
                    project.InspectionStarted = default;
                }
                else
                {
                    project.InspectionStarted = DateTimeOffset.Parse(doc.GetString("inspectionStarted"));
                }
                project.UseAttachmentDoc = false;
                project.DataRepository = (doc.Contains("dataRepository")) ? doc.GetString("dataRepository") : "";
                project.TaskRunnerId = doc.GetLong("taskRunnerId");
                project.Status = doc.GetString("status");
                // Taken from the questionnaire's own status here; GetMonitorStatus can overwrite
                // it from a monitor document.
                project.IsReceivedByMonitor = doc.GetString("status") == "Received";
                project.IsReviewed = project.Status == "Reviewed";
                project.VerifyAllAnswers = doc.Contains("verifyAllAnswers") ? doc.GetBoolean("verifyAllAnswers") : false;
                project.HeaderSectionId = doc.Contains("headerSectionId") ? doc.GetLong("headerSectionId") : 0;
                project.Complete = doc.GetBoolean("complete");
                project.SendToManager = doc.Contains("sendToManager") ? doc.GetBoolean("sendToManager") : false;
                project.ManagerEmail = doc.Contains("managerEmail") ? doc.GetString("managerEmail") : "";
                project.ManagerQueue = doc.Contains("managerQueue") ? doc.GetString("managerQueue") : "";
                project.InspectorQueue = doc.Contains("inspectorQueue") ? doc.GetString("inspectorQueue") : "";
                project.ManagerReceived = doc.Contains("managerReceived") ? doc.GetBoolean("managerReceived") : false;
                // Treated as a reinspection only when parentQqi_Id is present and positive; a
                // value of 0 or below counts as none.
                project.Reinspection = doc.Contains("parentQqi_Id") ? (doc.GetLong("parentQqi_Id") > 0) : false;
                project.GroupBy = doc.Contains("groupBy") ? doc.GetString("groupBy") : "";
                project.Inspector = doc.Contains("inspector") ? doc.GetString("inspector") : "";
                project.CanOpen = doc.Contains("canOpen") ? doc.GetBoolean("canOpen") : false;
                // The stored value is parsed through its string form, so a stored number or
                // numeric string both work; for example, 1.2 becomes "1.2" and then 1.2m. A
                // missing key gives 0.1.
                project.DocVersion = doc.Contains("docVersion") ? Decimal.Parse(doc.GetValue("docVersion").ToString()) : (decimal)0.1;
                project.MinAppVersion = doc.Contains("minAppVersion") ? Decimal.Parse(doc.GetValue("minAppVersion").ToString()) : (decimal)0.1;
                // A missing canOpen key means the inspection can be opened, overriding the false
                // assigned above; a stored value is kept as is.
                if (!doc.Contains("canOpen")) project.CanOpen = true;

                // Runs after the canOpen default, so it always wins. For example, SamplingGrpId 7
                // with TestLotOrder 0 is a group member not chosen as a test lot, so it is blocked
                // and given an explanation.
                if (project.SamplingGrpId > 0 && project.TestLotOrder == 0)
                {
                    project.CanOpen = false;
                    project.ErrorMessage = "This inspection is in a sampling group and has not been set as a test sampling inspection.";
                }

                // When sorting by inspector with rows "A", "A", "B": the first differs from the
                // seed and shows a header, the second matches and hides it, and the third changes
                // and shows it again.
                var projectHolderValue = GetCurrentValueForSorting(session, project);
                if (lastValueForSorting != projectHolderValue)
                {
                    lastValueForSorting = projectHolderValue;
                    project.GroupHeaderVisible = true;
                }
                else
                {
                    project.GroupHeaderVisible = false;
                }

                // Sorting by qqi_Id or by an unknown key yields an empty value, so no row ever
                // shows a header even though the running value was updated.
                if (string.IsNullOrEmpty(lastValueForSorting))
                {
                    project.GroupHeaderVisible = false;
                }

                project.SectionHeader = projectHolderValue;

                project.ManagerGroup = doc.Contains("managerGroup") ? doc.GetString("managerGroup") : "managers";
                project.iTypeGroupId = doc.Contains("itypeGroupID") ? doc.GetInt("itypeGroupID") : 0;
                project.SuperPhone = doc.Contains("superPhone") ? doc.GetString("superPhone") : "";
                project.InspectorPhone = doc.Contains("inspectorPhone") ? doc.GetString("inspectorPhone") : "";

                // The suffix is added only when the inspection was sent to a manager who has not
                // received it and the current user is not that manager.
                var sendToManagerStatus = project.SendToManager && project.ManagerReceived == false && project.ManagerEmail != session.UserCtx.Username ? " Not Received by Manager" : "";
                project.ActionToConfirm = doc.Contains("actionToConfirm") ? doc.GetString("actionToConfirm") : "";
                project.TransferTo = doc.Contains("transferTo") ? doc.GetString("transferTo") : "";
                project.TransferToCellPhone = doc.Contains("transferToCellPhone") ? doc.GetString("transferToCellPhone") : "";
                project.InspectorCategory = doc.GetString("inspectorCategory");
                // The display name is built from parts in a fixed order. For example, name "Lot
                // 4", inspectionStatus "Pass", no action and SwapQqi_Id 55 gives "Lot 4 (Pass)
                // (swapped with 55)".
                project.ProjectName = doc.GetString("name")
                    + (doc.GetString("inspectionStatus") == "" ? "" : " (" + doc.GetString("inspectionStatus") + ")")
                    + sendToManagerStatus
                    + (project.ActionToConfirm == "" ? "" : " - Confirm to " + project.ActionToConfirm)
                    + (project.SwapQqi_Id > 0 ? " (swapped with " + project.SwapQqi_Id.ToString() + ")" : "");
                // A document never submitted reports the current time as its last submission.
                project.LastSubmittedTime = doc.Contains("lastSubmittedTime") ? doc.GetDate("lastSubmittedTime") : DateTimeOffset.Now;

                project.SupportEmail = doc.Contains("supportEmail") ? doc.GetString("supportEmail") : "support@inspections.example";
                var parse = doc.Contains("alerts") ? doc.GetString("alerts") : "";
                // An empty alerts string splits into a single empty token, which becomes an empty
                // list; "a|b" becomes ["a", "b"].
                var tokens = parse.Split('|');
                project.Alerts = tokens.Length <= 1 && tokens[0] == "" ? new List<string>() : tokens.ToList<string>();
                project.MarketAreaId = doc.Contains("marketareaid") ? doc.GetInt("marketareaid") : 0;
                // Called last, once every field this document supplies has been assigned to the
                // cell model.
                project.SetColor();
            }
            return lastValueForSorting;
        }

        /// <summary>
        /// Returns an empty string on success or a message explaining the refusal. A test-lot
        /// inspection itself cannot be auto passed; any other member needs
        /// IsSampleInspectionPassed. testLotOrder is read fresh from the database, while the group
        /// and limit come from the cached cell model.
        /// </summary>
        public string SetAutoPassInspection(Database db, ProjectListCellModel project)
        {
            var errorMessage = string.Empty;
            using (var doc = db.GetDocument(project.ProjectDocId))
            {
                if (doc.GetInt("testLotOrder") > 0)
                {
                    errorMessage = "This inspection is set as test sampling inspection and cannot be auto passed.";
                }
                else if (!IsSampleInspectionPassed(db, project.SamplingGrp, project.MaxTestLots))
                {
                    errorMessage = "Test sampling inspection(s) have not been passed yet.  Cannot auto pass the inspection.";
                }
                else
                {
                    AutoPassFailInspection(db, project.ProjectDocId, "Pass");
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Refuses for a test-lot inspection and succeeds only when a second or third test lot has
        /// status "Fail". Returns an empty string on success.
        /// </summary>
        public string SetAutoFailInspection(Database db, ProjectListCellModel project)
        {
            var errorMessage = string.Empty;
            using (var doc = db.GetDocument(project.ProjectDocId))
            {
                if (doc.GetInt("testLotOrder") > 0)
                {
                    errorMessage = "This inspection is set as test sampling inspection and cannot be auto passed.";
                }
                else if (!IsSecondOrThirdSampleFailed(db, project.SamplingGrp))
                {
                    errorMessage = "Neither second nor third test sampling inspection failed.  Cannot auto fail the inspection.";
                }
                else
                {
                    AutoPassFailInspection(db, project.ProjectDocId, "Fail");
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Submits the inspection without answers: every question is set to na=true, the start, end
        /// and submission times become now, scores become 0, a new guid is stored, the current user
        /// is recorded as submitter, and the document is saved once. A missing questions array is
        /// written back empty.
        /// </summary>
        void AutoPassFailInspection(Database db, string docId, string status)
        {
            using (var doc = db.GetDocument(docId))
            {
                using (var mutableDoc = doc.ToMutable())
                {
                    var mutableQuestions = mutableDoc.GetArray("questions");
                    if (mutableQuestions == null)
                    {
                        mutableQuestions = new MutableArrayObject();
                    }
                    // Edits go into a mutable copy while the original array is walked by index,
                    // and the copy replaces the array before the save.
                    var tempQuestions = mutableQuestions.ToMutable();
                    for (int i = 0; i < mutableQuestions.Count; i++)
                    {
                        MutableDictionaryObject mutableQuestion = mutableQuestions.GetDictionary(i);
                        MutableDictionaryObject tempQuestion = mutableQuestion.ToMutable();
                        tempQuestion.SetBoolean("na", true);
                        tempQuestions.SetDictionary(i, tempQuestion);
                    }
                    mutableDoc.SetDate("inspectionStarted", new DateTimeOffset(DateTime.Now));
                    mutableDoc.SetDate("inspectionEnded", new DateTimeOffset(DateTime.Now));
                    mutableDoc.SetString("inspectionStatus", status);
                    mutableDoc.SetDouble("score", 0);
                    mutableDoc.SetDouble("scoreWithValue", 0);
                    mutableDoc.SetString("guid", Guid.NewGuid().ToString());
                    mutableDoc.SetDate("lastSubmittedTime", new DateTimeOffset(DateTime.Now));
                    mutableDoc.SetString("submitter", UserContext.Instance.Username);
                    mutableDoc.SetArray("questions", tempQuestions);
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Passes if a member with testLotOrder 1 has status "Pass". Otherwise it passes only when
        /// the number of test lots has reached maxTestLots and no later test lot is incomplete or
        /// failed. With a limit of 3, lots 1 Fail, 2 Pass and 3 Pass give true; if lot 3 is Fail,
        /// or only two lots exist, the result is false.
        /// </summary>
        private bool IsSampleInspectionPassed(Database db, List<long> samplingGrp, int maxTestLots)
        {
            var isSamplingInspectionComplete = false;
            var isTestLotsComplete = true;
            var sampleInspectionCount = GetSampleInspectionCount(db, samplingGrp);
            foreach (var group in samplingGrp)
            {
                using (var doc = db.GetDocument(Constants.DocPrefix + group.ToString()))
                {
                    if (doc != null)
                    {
                        var testLotOrder = doc.GetInt("testLotOrder");
                        if (testLotOrder == 1 && doc.GetString("inspectionStatus") == "Pass")
                        {
                            isSamplingInspectionComplete = true;
                            break;
                        }
                        else
                        {
                            //  Test sampling inspections are in progress.  Test all sampling inspections have been complete and have failed.
                            if ((sampleInspectionCount >= maxTestLots) && (testLotOrder > 1))
                            {
                                if (!doc.GetBoolean("complete"))
                                {
                                    isTestLotsComplete = false;
                                    break;
                                }
                                else if (doc.GetString("inspectionStatus") == "Fail")
                                {
                                    isTestLotsComplete = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            isSamplingInspectionComplete = isSamplingInspectionComplete || (isTestLotsComplete && sampleInspectionCount >= maxTestLots);
            return isSamplingInspectionComplete;
        }

        /// <summary>
        /// Rewrites every existing member of the group. Each member whose iKey matches TestLotIKey
        /// becomes test lot 1 and all others get 0. Each member also receives the group string and
        /// id, and the group name as groupBy when one is given. Returns 1 when the inspection with
        /// the given qqi_Id was made the test lot, otherwise 0.
        /// </summary>
        public int UpdateSamlingGrp(Database db, List<long> samplingGrp, SamplingGrpInfo samplingGrpInfo, long qqi_Id)
        {
            var isInspectionInSamplingGrp = false;
            foreach (var group in samplingGrp)
            {
                // Assign inspections in the sampling group
                using (var doc = db.GetDocument(Constants.DocPrefix + group.ToString()))
                {
                    if (doc != null)
                    {
                        using (var mutableDoc = doc.ToMutable())
                        {
                            if (mutableDoc.GetLong("iKey") == samplingGrpInfo.TestLotIKey)
                            {
                                mutableDoc.SetInt("testLotOrder", 1); //  Set the first inspection as a test lot inspection
                                if (mutableDoc.GetLong("qqi_Id") == qqi_Id)
                                {
                                    isInspectionInSamplingGrp = true;
                                }
                            }
                            else
                            {
                                mutableDoc.SetInt("testLotOrder", 0);
                            }
                            mutableDoc.SetString("samplingGrp", samplingGrpInfo.SamplingGrp);
                            mutableDoc.SetLong("samplingGrpId", samplingGrpInfo.SamplingGrpId);
                            if (!string.IsNullOrEmpty(samplingGrpInfo.SamplingGrpName))
                            {
                                mutableDoc.SetString("groupBy", samplingGrpInfo.SamplingGrpName);
                            }
                            db.Save(mutableDoc);
                        }
                    }
                }
            }
            return isInspectionInSamplingGrp ? 1 : 0;
        }

        /// <summary>
        /// Adds the inspection as the next test lot. The inspection must not already be a test lot,
        /// the first test lot must have failed, and the count must be below MaxTestLots. The new
        /// order is the current count plus one; for example, one existing lot gives order 2.
        /// </summary>
        public string SetNextSampleInspection(Database db, ProjectListCellModel project)
        {
            var errorMessage = string.Empty;
            // Resolved before any checks; it is empty when no member has testLotOrder 1, and
            // IsFirstSampleFailed then reports false.
            var firstSampleDocId = GetFirstSampleDoc(db, project.SamplingGrp);
            using (var doc = db.GetDocument(project.ProjectDocId))
            {
                if (doc.GetInt("testLotOrder") > 0)
                {
                    errorMessage = "This inspection has already been set as test sampling inspection.";
                }
                else if (!IsFirstSampleFailed(db, firstSampleDocId))
                {
                    errorMessage = "The first test sampling inspection is not failed.";
                }
                else
                {
                    var sampleInspectionCount = GetSampleInspectionCount(db, project.SamplingGrp);
                    if (sampleInspectionCount >= project.MaxTestLots)
                    {
                        errorMessage = string.Format("Cannot have more than {0} sampling inspections.", project.MaxTestLots);
                    }
                    else
                    {
                        sampleInspectionCount++;
                        using (var mutableDoc = doc.ToMutable())
                        {
                            mutableDoc.SetInt("testLotOrder", sampleInspectionCount);
                            // AssignInspectionItem performs the save, so the new testLotOrder and
                            // the copied answers are written together.
                            AssignInspectionItem(db, firstSampleDocId, mutableDoc);
                        }
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Allowed only for an inspection that is not a test lot and belongs to a non-empty group,
        /// and refused once any member's test lot is already complete.
        /// </summary>
        public bool CanSetSamplingTestLot(Database db, ProjectListCellModel project)
        {
            var retValue = true;
            if (project.TestLotOrder == 0 && project.SamplingGrp.Count > 0)
            {
                foreach (var group in project.SamplingGrp)
                {
                    using (var doc = db.GetDocument(Constants.DocPrefix + group.ToString()))
                    {
                        if (doc != null)
                        {
                            if (doc.GetInt("testLotOrder") > 0 && doc.GetBoolean("complete"))
                            {
                                retValue = false;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Depends only on the cached Complete flag; the database is not consulted.
        /// </summary>
        public bool CanResetToSampleLot(Database db, ProjectListCellModel project)
        {
            return project.Complete == false;
        }

        /// <summary>
        /// Makes the selected inspection test lot 1 and sets every other existing member to 0. It
        /// does not check for a completed test lot the way CanSetSamplingTestLot does, and it
        /// always returns an empty string.
        /// </summary>
        public string SetTestLotSampleInspection(Database db, ProjectListCellModel project)
        {
            var retValue = string.Empty;
            if (project.TestLotOrder == 0 && project.SamplingGrp.Count > 0)
            {
                foreach (var group in project.SamplingGrp)
                {
                    using (var doc = db.GetDocument(Constants.DocPrefix + group.ToString()))
                    {
                        if (doc != null)
                        {
                            using (var mutableDoc = doc.ToMutable())
                            {
                                if (mutableDoc.GetLong("qqi_Id") == project.Qqi_Id)
                                {
                                    mutableDoc.SetInt("testLotOrder", 1); //  Set the selected inspection as a test lot inspection
                                }
                                else
                                {
                                    mutableDoc.SetInt("testLotOrder", 0);
                                }
                                db.Save(mutableDoc);
                            }
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Looks up the document by DocPrefix plus Qqi_Id rather than ProjectDocId and clears its
        /// testLotOrder. Any exception is returned as its message, and an empty string means
        /// success.
        /// </summary>
        public string ResetToSampleLotInspection(Database db, ProjectListCellModel project)
        {
            var retValue = string.Empty;
            try
            {
                using (var doc = db.GetDocument(Constants.DocPrefix + project.Qqi_Id))
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetInt("testLotOrder", 0);
                        db.Save(mutableDoc);
                    }
                }
            }
            catch (Exception e)
            {
                retValue = e.Message;
            }
            return retValue;
        }

        /// <summary>
        /// Finds the source's failed question with the same qsi_Id and qq_Id, copies its answers,
        /// and replaces the question's files with a fresh array of the copied images. It stops at
        /// the first match and returns false when there is no match or no failedQuestions array.
        /// </summary>
        private bool CopyInspectionItems(Document sourceDoc, MutableDictionaryObject mutableQuestion)
        {
            var retValue = false;

            var failedQuestions = sourceDoc.GetArray("failedQuestions");
            if (failedQuestions == null)
            {
                failedQuestions = new MutableArrayObject();
            }
            for (int i = 0; i < failedQuestions.Count; i++)
            {
                var sourceQuestion = failedQuestions.GetDictionary(i);
                if (mutableQuestion.GetLong("qsi_Id") == sourceQuestion.GetLong("qsi_Id")
                    && mutableQuestion.GetLong("qq_Id") == sourceQuestion.GetLong("qq_Id"))
                {
                    Helpers.CopyInspectionAnswers(sourceQuestion, mutableQuestion);

                    var files = new MutableArrayObject();
                    Helpers.CopyInspectionImages(sourceQuestion, files);
                    mutableQuestion.SetArray("files", files);

                    retValue = true;
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Every question in the target is either filled from a matching failed question in the
        /// source document or marked N/A, and the rebuilt array is saved with the target.
        /// </summary>
        void AssignInspectionItem(Database db, string sourceDocId, MutableDocument mutableDoc)
        {
            using (var doc = db.GetDocument(sourceDocId))
            {
                MutableArrayObject mutableQuestions = mutableDoc.GetArray("questions");
                MutableArrayObject tempQuestions = mutableQuestions.ToMutable();
                for (int i = 0; i < mutableQuestions.Count; i++)
                {
                    MutableDictionaryObject mutableQuestion = mutableQuestions.GetDictionary(i);
                    MutableDictionaryObject tempQuestion = mutableQuestion.ToMutable();
                    if (!CopyInspectionItems(doc, tempQuestion))
                    {
                        tempQuestion.SetBoolean("na", true);
                    }
                    tempQuestions.SetDictionary(i, tempQuestion);
                }
                mutableDoc.SetArray("questions", tempQuestions);
                db.Save(mutableDoc);
            }
        }

        /// <summary>
        /// Counts members whose testLotOrder is above zero; a missing document counts as 0.
        /// </summary>
        private int GetSampleInspectionCount(Database db, List<long> samplingGrp)
        {
            var retValue = 0;
            foreach (var group in samplingGrp)
            {
                using (var doc = db.GetDocument(Constants.DocPrefix + group.ToString()))
                {
                    var testLotOrder = doc?.GetInt("testLotOrder") ?? 0;
                    if (testLotOrder > 0)
                    {
                        retValue++;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// The loop does not stop early, so if several members carry order 1, the id of the last
        /// one found is returned; if none does, the result is empty.
        /// </summary>
        private string GetFirstSampleDoc(Database db, List<long> samplingGrp)
        {
            var retValue = string.Empty;
            foreach (var group in samplingGrp)
            {
                using (var doc = db.GetDocument(Constants.DocPrefix + group.ToString()))
                {
                    if (doc != null && doc.GetInt("testLotOrder") == 1)
                    {
                        retValue = doc.Id;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// True only when the document exists, is test lot 1 and has status "Fail".
        /// </summary>
        private bool IsFirstSampleFailed(Database db, string docId)
        {
            var retValue = false;
            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    if (doc.GetInt("testLotOrder") == 1)
                    {
                        if (doc.GetString("inspectionStatus") == "Fail")
                        {
                            retValue = true;
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// True when any member at order 2 or 3 has status "Fail"; orders 4 and above are not
        /// considered.
        /// </summary>
        private bool IsSecondOrThirdSampleFailed(Database db, List<long> samplingGrp)
        {
            var retValue = false;
            foreach (var group in samplingGrp)
            {
                using (var doc = db.GetDocument(Constants.DocPrefix + group.ToString()))
                {
                    if (doc != null)
                    {
                        if (doc.GetInt("testLotOrder") == 2 || doc.GetInt("testLotOrder") == 3) 
                        {
                            if (doc.GetString("inspectionStatus") == "Fail")
                            {
                                retValue = true;
                            }
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Posts the user's credentials and the two ids as JSON; JsonConvert.ToString quotes and
        /// escapes the strings, while the numbers are inserted as they are. A non-success status
        /// returns an empty SamplingGrpInfo, and a timeout or network failure throws to the caller.
        /// </summary>
        public async Task<SamplingGrpInfo> GetSamplingGrp(long samplingGrpId, long qqi_Id)
        {
            var retValue = new SamplingGrpInfo();

            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMilliseconds(Constants.LoginTimeOutInMSec);
                var payload = "{ \"name\":" + JsonConvert.ToString(UserContext.Instance.Username) + ", \"Password\": " + JsonConvert.ToString(UserContext.Instance.Password)
                    + ",\"SamplingGrpId\": " + samplingGrpId.ToString()
                    + ", \"QqiId\": " + qqi_Id.ToString() + "}";
                HttpRequestMessage request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(Constants.FixSamlingGrpUrl),
                    Content = new StringContent(payload, System.Text.Encoding.UTF8, "application/json")
                };
                using (var responseMessage = await httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        var json = await responseMessage.Content.ReadAsStringAsync();
                        retValue = JsonConvert.DeserializeObject<SamplingGrpInfo>(json);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns an empty string when the server answers with a success status and a fixed
        /// message otherwise; exceptions from sending are not caught here.
        /// </summary>
        public async Task<string> RequestNewReport(long qqi_Id, long iKey)
        {
            var error = string.Empty;

            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMilliseconds(Constants.LoginTimeOutInMSec);
                var payload = "{ \"name\":" + JsonConvert.ToString(UserContext.Instance.Username) + ", \"Password\": " + JsonConvert.ToString(UserContext.Instance.Password)
                    + ",\"QqiId\": " + qqi_Id.ToString()
                    + ", \"IKey\": " + iKey.ToString()
                    + ", \"InspectorId\": " + UserContext.Instance.InspectorId.ToString()
                    + " }";
                HttpRequestMessage request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(Constants.RequestNewReportUrl),
                    Content = new StringContent(payload, System.Text.Encoding.UTF8, "application/json")
                };
                using (var responseMessage = await httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        error = "Failed to request new report.  Please contact IT.";
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Supplies the group-header text for the current sort key; qqi_Id and unknown keys give an
        /// empty string, which suppresses headers.
        /// </summary>
        private string GetCurrentValueForSorting(CouchbaseContext session, ProjectListCellModel project)
        {
            switch (session.InspectionsSortBy)
            {
                case "groupBy":
                    return project.GroupBy;
                case "inspector":
                    return project.Inspector;
                case "qqi_Id":
                    return string.Empty;
                case "dateScheduled":
                    // The scheduled date is formatted as year-month-day after a fixed prefix, so
                    // rows on the same day share one header.
                    return "Date Scheduled On " + project.DateScheduled.ToString("yyyy-MM-dd");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Queries monitor documents for the inspection and reports whether the first row's status
        /// is "Received"; the break means later rows are never examined.
        /// </summary>
        private bool ReceiveddByMonitor(CouchbaseContext session, long qqi_Id)
        {
            var isFound = false;
            using (var query = QueryBuilder.Select(Constants.StatusResult)
                .From(DataSource.Database(session.DocDatabase))
                    .Where(Constants.Qqi_IdProperty.EqualTo(Expression.Long(qqi_Id)).And(Constants.TypeProperty.EqualTo(Expression.String(Constants.MonitorType)))))
            {
                var resultSet = query.Execute().ToList();
                foreach (var row in resultSet)
                {
                    if (row.GetString("status") == "Received")
                    {
                        isFound = true;
                    }
                    break;
                }
            }
            return isFound;
        }

        /// <summary>
        /// Copies the first monitor row's fields into the cell model. When no monitor document
        /// exists and the current user is the manager of a sent-to-manager inspection, the
        /// inspection is blocked with an error instead. Any exception is swallowed and leaves the
        /// fields unchanged.
        /// </summary>
        private void GetMonitorStatus(CouchbaseContext session, ProjectListCellModel project)
        {
            try
            {
                using (var query = QueryBuilder.Select(Constants.StatusResult, Constants.CompletedResult, Constants.SubmitCountResult
                                                        , Constants.ManagerReceivedResult, Constants.VerifyInspectionReceivedResult, Constants.CallITBeforeSubmitResult)
                    .From(DataSource.Database(session.DocDatabase))
                        .Where(Constants.Qqi_IdProperty.EqualTo(Expression.Long(project.Qqi_Id)).And(Constants.TypeProperty.EqualTo(Expression.String(Constants.MonitorType)))))
                {
                    var resultSet = query.Execute().ToList();
                    //if the monitor document is not found
                    if (resultSet.Count == 0 && project.SendToManager && project.ManagerEmail == UserContext.Instance.Username)
                    {
                        project.CanOpen = false;
                        project.ErrorMessage = "Missing Monitor document!  Please contact IT to resolve the issue.";
                        return;

                    }
                    foreach (var row in resultSet)
                    {
                        project.IsReceivedByMonitor = row.GetString("status") == "Received";
                        project.MonitorCompleted = row.GetBoolean("completed");
                        project.ManagerReceived = row.Contains("managerReceived") ? row.GetBoolean("managerReceived") : false;
                        project.SubmitCount = row.Contains("submitCount") ? row.GetInt("submitCount") : 0;
                        project.VerifyInspectionReceived = row.Contains("verifyInspectionReceived") ? row.GetBoolean("verifyInspectionReceived") : false;
                        project.CallITBeforeSubmit = row.Contains("callITBeforeSubmit") ? row.GetBoolean("callITBeforeSubmit") : false;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stamps the start time and the first three characters of the local standard time-zone
        /// name, then saves.
        /// </summary>
        public void UpdateInspectionStared(Database db, string docId)
        {
            using (var doc = db.GetDocument(docId))
            {
                using (var mutableDoc = doc.ToMutable())
                {
                    mutableDoc.SetDate("inspectionStarted", new DateTimeOffset(DateTime.Now));
                    mutableDoc.SetString("timeZone", TimeZoneInfo.Local.StandardName.Substring(0, 3));
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Nothing to release; the class keeps no fields.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
