/*
 * Static helpers that keep inspection documents in a local Couchbase Lite database, copy them to
 * Dropbox or Azure blob storage, rebuild them from Azure, and build the counts, warnings, emails,
 * text messages, PDFs, popups and canvas objects the app needs. Many methods open a document by
 * Constants.DocPrefix plus a qqi_Id, copy it with ToMutable, change nested entries in its
 * "questions" array and each question's "files" array, and save it back. Uploads and downloads
 * share blob names: the inspection folder, then id.extension for files, "Signature.jpg", "ImgQqii"
 * names for tension-grid bitmaps and the document JSON. This lets CreateInspectionFromAzureStorage
 * and CreateQuestion read back what SaveJsonToAzureStorage writes when its suffix is empty. A file
 * whose "updatedId" equals its "id" counts as uploaded: SaveJsonToAzureStorage skips such files,
 * and MarkFilesUploadedToAzureStorage makes the two values equal once uploads succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Twilio;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;
using Azure.Storage.Queues;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using ExifLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Questionnaire.Core.Models;
using Questionnaire.Core.Services;
using Questionnaire.Core.Tranforms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Path = System.IO.Path;
using Point = Xamarin.Forms.Point;
using Syncfusion.XForms.PopupLayout;
using Acr.UserDialogs;
using Questionnaire.Core.CustomControls;
using System.Collections.ObjectModel;

namespace Questionnaire.Core.Util
{
    /// <summary>
    /// Holds no state of its own: every member works only on its arguments, the database passed in,
    /// the Constants values and, in a few places, UserContext.Instance, so calls can be made in any
    /// order.
    /// </summary>
    public static class Helpers
    {

        /// <summary>
        /// Returns true when the answer control is "Image" or "Pdf", or when "requireAttachment" is
        /// set. Either test alone is enough, so a text question that requires an attachment also
        /// counts.
        /// </summary>
        public static bool IsAttachment(DictionaryObject item)
        {
            bool result = false;

            if (item["answerControl"].String == "Image" || item["answerControl"].String == "Pdf")
                result = true;

            if (item["requireAttachment"].Boolean)
                result = true;

            return result;
        }

        /// <summary>
        /// Replaces each run of one or more characters outside ASCII letters and digits with a
        /// single underscore, so "Roof / Attic?" becomes "Roof_Attic_". An empty string stays
        /// empty.
        /// </summary>
        public static string RemoveFilenameIllegalCharacters(string filename)
        {
            var result = Regex.Replace(filename, @"[^0-9a-zA-Z]+", "_");

            return result;
        }

        /// <summary>
        /// Builds an unsaved MediaInfo in "insert" mode for a new attachment. SaveQuestionImages
        /// later reads its Mode, Id, Tag and Content to add a file entry to the parent question. A
        /// timestamp of DateTime.MinValue means no capture time is known, and the current local
        /// time is used instead; ConvertTimeFromJpegInfo returns exactly that value for photos
        /// without an EXIF time.
        /// </summary>
        public static MediaInfo CreateMediaInfo(byte[] content, QuestionCellModel item,
            bool isTakenPhoto, double geoLocX, double geoLocY, DateTime timestamp, string extension, string customFilename = "")
        {

            DateTime now = DateTime.Now;
            // The yyyyMMddHHmmss stamp has one-second resolution. It supplies the image id and,
            // sliced below, the display tag.
            string Id = now.ToString("yyyyMMddHHmmss");

            // PDF and CanvasToPdf answers use the sanitized question text as their id, so every
            // PDF of one question gets the same id. Images get "Img" plus the stamp.
            var Item = (item.AnswerControl == "Pdf" || item.AnswerControl== "CanvasToPdf")  ? RemoveFilenameIllegalCharacters(item.Question) : "Img" + Id;

            // FileExtension is forced to "pdf" for the two PDF controls, whatever extension is
            // passed. Tag reorders the stamp slices (month from index 4, day from 6, year from 0,
            // hour from 8, minute from 10) into "MM/dd/yyyy HH:mm". UpdatedId starts empty, so for
            // any non-empty Id the file reads as not yet uploaded.
            var mediaInfo =  new MediaInfo
            {
                Id = Item,
                UpdatedId= "",
                FileExtension = (item.AnswerControl == "Pdf" || item.AnswerControl == "CanvasToPdf" ) ? "pdf" : extension,
                Filename = customFilename,
                Tag = Id.Substring(4, 2) + "/" + Id.Substring(6, 2) + "/" + Id.Substring(0, 4) + " " + Id.Substring(8, 2) + ":" + Id.Substring(10, 2),
                Content = content,
                Parent = item,
                Mode = "insert",
                IsTakenPhoto = isTakenPhoto,
                GeoLocX = geoLocX,
                GeoLocY = geoLocY,
                FilePathId = Guid.NewGuid().ToString(),
                Timestamp = timestamp == DateTime.MinValue ? DateTime.Now : timestamp,
                Deleted = false
            };
            return mediaInfo;
        }

        public static byte[] ResizeImageIOS(this byte[] imageData, float minLength)
        {
            return imageData;
        }

        public static byte[] ResizeImageAndroid(byte[] imageData, float minLength)
        {
            return imageData;
        }

        /// <summary>
        /// Returns null for null input. Otherwise it wraps the bytes in one MemoryStream that the
        /// ImageSource factory lambda returns on each call.
        /// </summary>
        public static ImageSource ByteArrayToImageSource(byte[] values)
        {
            ImageSource imgsrc = null;
            if (values == null)
                return null;
            Stream stream = new MemoryStream(values);
            imgsrc = ImageSource.FromStream(() => stream);

            return imgsrc;
        }

        /// <summary>
        /// Counts the "|"-separated parts, keeping empty entries. "a|b" gives 2, "a|" also gives 2,
        /// and null or empty gives 0. GetSectionItemInfo treats any positive count as a failed
        /// question.
        /// </summary>
        public static int GetFailedReasonCount(string str)
        {
            if (string.IsNullOrEmpty(str))
                return 0;

            // StringSplitOptions.None keeps empty parts, which is why a trailing separator still
            // adds one to the count.
            var array = str.Split("|", StringSplitOptions.None);

            return array.Length;
        }

        /// <summary>
        /// Tallies the questions of one section (sectionId against each question's qsi_Id) into
        /// total, N/A, error, complete and incomplete counts. Only the first query result is read.
        /// Any exception is swallowed, so a partly filled SectionItemInfo can come back without
        /// notice.
        /// </summary>
        public static SectionItemInfo GetSectionItemInfo(Database db, long qqi_Id, long sectionId)
        {
            bool isGridSection = false;

            var info = new SectionItemInfo();

            try
            {
                // Selects only the questions array of questionnaire documents whose qqi_Id
                // matches.
                using (var query = QueryBuilder.Select(Constants.QuestionResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(qqi_Id)))))
                {
                    var resultSet = query.Execute();
                    var list = resultSet.ToList();

                    foreach (var result in list)
                    {
                        var questions = result.GetArray("questions");

                        for (int k = 0; k < questions.Count; k++)
                        {
                            var question = questions[k].Dictionary;

                            if (question["qsi_Id"].Long == sectionId)
                            {
                                // Entries without an "isQuestion" key count as questions; only an
                                // explicit false excludes them.
                                if (question.Contains("isQuestion") == false || question["isQuestion"].Boolean)
                                {
                                    info.TotalCount++;
                                    // NACount rises independently of the branch below, so an N/A
                                    // question that is also failed adds to both NACount and
                                    // ErrorCount.
                                    if (question["na"].Boolean)
                                        info.NACount++;
                                    //Item failed should be check first, don't move them after question being completed
                                    if (question["inspectionFailed"].Boolean || question["itemFailed"].Boolean || GetFailedReasonCount(question["failedReasons"].String) > 0) // builder could fail the entire inspection by fail a single question
                                    {
                                        // Because failure is tested first, a question flagged both
                                        // failed and incomplete lands here and never reaches
                                        // IncompleteCount.
                                        info.ErrorCount++;
                                        info.CompleteCount++;    // question not count as complete question from count perspective, but it should be count as completed for status change
                                    }
                                    else if (question["na"].Boolean)
                                    {
                                        // Reached only for N/A questions that are not failed; they
                                        // count as complete.
                                        info.CompleteCount++;
                                    }
                                    else if (question["incomplete"].Boolean)
                                    {
                                        // Reached only for questions that are neither failed nor
                                        // N/A.
                                        info.IncompleteCount++;
                                    }
                                    else
                                    {
                                        // Everything else is complete. A completed "Grid" answer
                                        // sets the flag used by the single-question check after
                                        // the loop.
                                        info.CompleteCount++;
                                        if (question["answerControl"].String == "Grid")
                                            isGridSection = true;
                                    }
                                }
                            }
                        }

                        // Stops after the first matching document.
                        break;
                    }
                }

                // A section whose only counted question is a completed Grid is reported as
                // incomplete: TotalCount 1 and CompleteCount 1 become CompleteCount 0 and
                // IncompleteCount 1. With two or more questions the flag has no effect.
                if (info.TotalCount == 1 && isGridSection)
                {
                    info.CompleteCount = 0;
                    info.IncompleteCount++;
                }

            }
            catch { }



            return info;
        }

        /// <summary>
        /// Returns true while the number of incomplete questions that are neither N/A nor failed
        /// stays at or below Constants.MaxIncompleteQuestions. Counting stops once the limit is
        /// passed: with a limit of 5, the sixth such question ends the scan and the result is
        /// false. Unlike GetSectionItemInfo, this check ignores failedReasons and isQuestion.
        /// </summary>
        public static bool CanOpenIncompleteView(Database db, long qqi_Id)
        {
            int count = 0;
            using (var query = QueryBuilder.Select(Constants.QuestionResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(qqi_Id)))))
            {
                var resultSet = query.Execute();
                var list = resultSet.ToList();

                foreach (var result in list)
                {
                    var questions = result.GetArray("questions");

                    for (int k = 0; k < questions.Count; k++)
                    {
                        var question = questions[k].Dictionary;
                        // N/A questions never count toward the limit, even when also flagged
                        // incomplete.
                        if (!question["na"].Boolean)
                        {
                            if (!question["inspectionFailed"].Boolean && !question["itemFailed"].Boolean )
                            {
                                if (question["incomplete"].Boolean)
                                    count++;

                                // Breaks the question loop as soon as the count exceeds the limit,
                                // since the answer can no longer change.
                                if (count > Constants.MaxIncompleteQuestions)
                                    break;
                            }
                        }

                    }

                    // Only the first matching document is examined.
                    break;
                }
            }

            return (count <= Constants.MaxIncompleteQuestions);
        }

        /// <summary>
        /// Writes the inspection to a Dropbox folder named after the document id under dropboxPath:
        /// each attached file as id.extension, the signature as Signature.jpg, and the document
        /// JSON with file contents and signature stripped. The local document is read but never
        /// saved, so its blobs stay in the database. With useAttachmentDoc, the separate attachment
        /// document goes to the same folder afterwards. A missing inspection document throws.
        /// </summary>
        public static void SaveToJson(Database db, string dropboxPath, long qqi_Id, bool useAttachmentDoc)
        {
            var dropboxRepo = new DropboxRepository();
            string docId = Constants.DocPrefix + qqi_Id.ToString();
            string submittedDropboxPath = dropboxPath + "/" + docId;

            // Creates the target folder only when it is missing, so repeated calls reuse the same
            // folder and add or overwrite files in it.
            if (!dropboxRepo.FolderExists(submittedDropboxPath))
                dropboxRepo.CreateFolder(submittedDropboxPath);

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Document not found!");
                }


                using (var mutableDoc = doc.ToMutable())
                {
                    // A document without "questions" is treated as an empty array, which gives a
                    // JSON copy with an empty list.
                    var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                    var mutableQuestionArray = arrayQuestions.ToMutable();

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        var arrayFile = arrayQuestions.GetDictionary(i);
                        var mutableQuestion = arrayFile.ToMutable();

                        var dictFiles = arrayFile.GetArray("files") == null ? new MutableArrayObject() : arrayFile.GetArray("files");
                        var mutableFileArray = dictFiles.ToMutable();

                        for (int k = 0; k < dictFiles.Count; k++)
                        {
                            var dictFile = dictFiles.GetDictionary(k);
                            var mutableFile = dictFile.ToMutable();

                            // A failed upload of one file is swallowed and the loop moves on. That
                            // file's entry still loses its content below.
                            try
                            {
                                dropboxRepo.AddFile(submittedDropboxPath, dictFile.GetString("id") + "." + dictFile.GetString("fileExtension"), dictFile.GetBlob("content").ContentStream);
                            }
                            catch { }

                            // Blobs are removed from the copy so that the serialized JSON carries
                            // only file metadata.
                            mutableFile.Remove("content");
                            mutableFileArray.SetDictionary(k, mutableFile);
                        }

                        mutableQuestion.SetArray("files", mutableFileArray);
                        mutableQuestionArray.SetDictionary(i, mutableQuestion);
                    }

                    // The signature is uploaded only when the property is not the empty string and
                    // a signature blob exists.
                    if (doc.GetString("inspectorSignature") != "" && doc.GetBlob("inspectorSignature") != null)
                    {
                        string filename = dropboxRepo.AddFile(submittedDropboxPath, "Signature.jpg", doc.GetBlob("inspectorSignature").ContentStream);
                    }

                    // The JSON copy never includes the signature property, uploaded or not.
                    mutableDoc.Remove("inspectorSignature");
                    mutableDoc.SetArray("questions", mutableQuestionArray);

                    string serializedJson = JsonConvert.SerializeObject(mutableDoc);

                    // Encoding.ASCII writes every non-ASCII character as '?', so curly quotes or
                    // degree signs in the text do not survive into this JSON unless converted
                    // earlier.
                    using (var ms = new MemoryStream(Encoding.ASCII.GetBytes(serializedJson)))
                    {
                        dropboxRepo.AddFile(submittedDropboxPath, docId + ".json", ms);
                    }
                }
            }


            // The attachment document id swaps DocPrefix for AttachmentDocPrefix in the same
            // qqi-based id, and its files land in the same folder as the inspection's.
            if (useAttachmentDoc)
                SaveAttachmentToJson(db, docId.Replace(Constants.DocPrefix, Constants.AttachmentDocPrefix), dropboxPath, dropboxRepo, submittedDropboxPath);

            // Disposed after the attachment upload, which shares this repository instance.
            dropboxRepo.Dispose();
        }

        /// <summary>
        /// Runs the same upload sequence as SaveToJson for the attachment document, but swallows
        /// every exception, including a missing document. A failed file upload ends the whole
        /// sequence instead of skipping one file. The steps run in the order files, signature,
        /// JSON, so a document without a signature blob uploads its files but not its JSON.
        /// </summary>
        private static void SaveAttachmentToJson(Database db, string docId, string dropboxPath, DropboxRepository dropbox, string submittedDropboxPath)
        {
            try
            {
                using (var doc = db.GetDocument(docId))
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                        var mutableQuestionArray = arrayQuestions.ToMutable();

                        for (int i = 0; i < arrayQuestions.Count; i++)
                        {
                            var arrayFile = arrayQuestions.GetDictionary(i);
                            var mutableQuestion = arrayFile.ToMutable();

                            var dictFiles = arrayFile.GetArray("files") == null ? new MutableArrayObject() : arrayFile.GetArray("files");
                            var mutableFileArray = dictFiles.ToMutable();

                            for (int k = 0; k < dictFiles.Count; k++)
                            {
                                var dictFile = dictFiles.GetDictionary(k);
                                var mutableFile = dictFile.ToMutable();

                                // Unlike SaveToJson there is no per-file catch here, so one
                                // unreadable blob stops the remaining files and the JSON.
                                dropbox.AddFile(submittedDropboxPath, dictFile.GetString("id") + "." + dictFile.GetString("fileExtension"), dictFile.GetBlob("content").ContentStream);

                                mutableFile.Remove("content");
                                mutableFileArray.SetDictionary(k, mutableFile);
                            }

                            mutableQuestion.SetArray("files", mutableFileArray);
                            mutableQuestionArray.SetDictionary(i, mutableQuestion);
                        }

                        // Requires a signature blob; without one the exception skips the JSON
                        // upload below.
                        string filename = dropbox.AddFile(submittedDropboxPath, "Signature.jpg", doc.GetBlob("inspectorSignature").ContentStream);

                        mutableDoc.Remove("inspectorSignature");
                        mutableDoc.SetArray("questions", mutableQuestionArray);

                        string serializedJson = JsonConvert.SerializeObject(mutableDoc);

                        using (var ms = new MemoryStream(Encoding.ASCII.GetBytes(serializedJson)))
                        {
                            dropbox.AddFile(submittedDropboxPath, docId + ".json", ms);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Uploads to Azure blob storage only the files whose "id" equals one of fileIds after
        /// trimming, under DocPrefix+qqi_Id/id.extension with no suffix. The document is not
        /// changed. Any error is swallowed silently and stops the remaining uploads, including the
        /// thrown missing-document exception and a matching entry without content.
        /// </summary>
        public static void UploadMissingImages(Database db, long qqi_Id, string[] fileIds)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            try
            {
                using (var doc = db.GetDocument(docId))
                {
                    if (doc == null)
                    {
                        throw new Exception("Document not found!");
                    }

                    using (var mutableDoc = doc.ToMutable())
                    {
                        var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");

                        for (int i = 0; i < arrayQuestions.Count; i++)
                        {
                            var arrayFile = arrayQuestions.GetDictionary(i);
                            var dictFiles = arrayFile.GetArray("files") == null ? new MutableArrayObject() : arrayFile.GetArray("files");

                            for (int k = 0; k < dictFiles.Count; k++)
                            {
                                var dictFile = dictFiles.GetDictionary(k);

                                // Each file is compared with every requested id, so a duplicated
                                // id in fileIds uploads the same file again.
                                foreach (var fileId in fileIds)
                                {
                                    if (dictFile.GetString("id") == fileId.Trim())
                                    {
                                        using (Stream stream = dictFile.GetBlob("content").ContentStream)
                                        {
                                            var filename = Constants.DocPrefix + qqi_Id.ToString() + "/" + dictFile.GetString("id") + "." + dictFile.GetString("fileExtension");

                                            // GetAwaiter().GetResult() blocks the calling thread
                                            // until the upload finishes; the returned result is
                                            // not inspected.
                                            var result =  AzureStorage.UploadFileAsync(
                                                Constants.AzureQueueConnectionStringV2,
                                                Constants.AzureInspectionContainer,
                                                filename,
                                                stream).GetAwaiter().GetResult();

                                            stream.Close();
                                        }
                                    }



                                }


                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Uploads only the signature blob, as Signature.jpg in the inspection folder. A missing
        /// document returns quietly. A document without a signature blob throws inside the try and
        /// is swallowed, so in neither case does the caller learn that nothing was sent.
        /// </summary>
        public static void UploadMissingSignature(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            try
            {
                using (var doc = db.GetDocument(docId))
                {
                    if (doc == null)
                    {
                        return;
                    }

                    using (var mutableDoc = doc.ToMutable())
                    {
                        // GetBlob returns null when no signature blob is stored, and reading
                        // ContentStream from it throws into the catch below.
                        using (Stream stream = doc.GetBlob("inspectorSignature").ContentStream)
                        {
                            var filename = Constants.DocPrefix + qqi_Id.ToString() + "/" + "Signature.jpg";

                            var result = AzureStorage.UploadFileAsync(
                                Constants.AzureQueueConnectionStringV2,
                                Constants.AzureInspectionContainer, 
                                filename,
                                stream).GetAwaiter().GetResult();

                            stream.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Uploads an inspection to Azure blob storage under the folder DocPrefix+qqi_Id+suffix:
        /// tension-grid bitmaps, attached files not yet uploaded, the signature, and finally the
        /// document JSON without blobs. The JSON comes from a mutable copy that is never saved, so
        /// the local document keeps its blobs; only MarkFilesUploadedToAzureStorage writes back.
        /// CreateInspectionFromAzureStorage and CreateQuestion read the folder without suffix, so a
        /// non-empty suffix produces a copy they do not read. A missing document throws.
        /// </summary>
        public static void SaveJsonToAzureStorage(Database db, long qqi_Id, bool useAttachmentDoc, string suffix= "")
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Document not found!");
                }

                // A stored forceUpload of true makes every file upload again, whatever its
                // updatedId.
                bool forceUpload = doc.Contains("forceUpload") ? doc.GetBoolean("forceUpload") : false;
                // Set by any failed file upload. It stops the database from marking files as
                // uploaded, so they are tried again on the next call.
                bool uploadFailed = false;



                using (var mutableDoc = doc.ToMutable())
                {
                    var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                    var mutableQuestionArray = arrayQuestions.ToMutable();

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        // Errors for one question are swallowed. That question keeps its
                        // unmodified entry in the copy, and the loop continues with the next one.
                        try
                        {
                            var arrayFile = arrayQuestions.GetDictionary(i);
                            var mutableQuestion = arrayFile.ToMutable();

                            // For "AnswerText" questions, curly quotes and the degree sign are
                            // swapped for ASCII markers before the ASCII encoding of the JSON
                            // below. The entry is rewritten only when the text changed.
                            if (arrayFile["tgtField"].String.Equals("AnswerText"))
                            {
                                string s1 = arrayFile.GetString("answer") ?? "";
                                string s2 = ConvertFromSymbolCharacters(s1);

                                if (!s1.Equals(s2))
                                    mutableQuestion.SetString("answer", s2);
                            }


                            var qqii_Id = arrayFile["qqii_Id"].Long;

                            // Tension-grid answers are arrays of canvas controls. Each BITMAP
                            // control's image is uploaded and its blob removed from the copy;
                            // GetTensionGridFiles later downloads the same names, without the
                            // suffix.
                            if (arrayFile.GetString("answerControl") == "Tension-Grid")
                            {
                                var arrayCtrls = arrayFile.GetArray("answer") == null ? new MutableArrayObject() : arrayFile.GetArray("answer");
                                var mutableCtrlArray = arrayCtrls.ToMutable();

                                for (int k = 0; k < arrayCtrls.Count; k++)
                                {
                                    var dictCtrl = arrayCtrls.GetDictionary(k);
                                    // Enum.Parse throws for an unknown ctrlType, which abandons
                                    // this question's rewrite through the catch below.
                                    var ctrlType = (CanvasControlType)Enum.Parse(typeof(CanvasControlType), dictCtrl.GetString("ctrlType"));
                                    if (ctrlType == CanvasControlType.BITMAP)
                                    {
                                        var mutableCtrl = dictCtrl.ToMutable();

                                        using (Stream stream = dictCtrl.GetBlob("bitmap").ContentStream)
                                        {
                                            // The name is ImgQqii<qqii_Id>_<index>.jpg. For
                                            // qqii_Id 77 and index 2 it is ImgQqii77_2.jpg inside
                                            // the suffixed inspection folder.
                                            var filename = Constants.DocPrefix + qqi_Id.ToString() + suffix + "/ImgQqii" + arrayFile["qqii_Id"].Long + "_" + dictCtrl.GetInt("index") + "." + "jpg";

                                            var result =  AzureStorage.UploadFileAsync(
                                                Constants.AzureQueueConnectionStringV2,
                                                Constants.AzureInspectionContainer,
                                                filename,
                                                stream).GetAwaiter().GetResult();

                                            stream.Close();
                                        }

                                        mutableCtrl.Remove("bitmap");
                                        mutableCtrlArray.SetDictionary(k, mutableCtrl);
                                    }
                                }
                                mutableQuestion.SetArray("answer", mutableCtrlArray);
                            }

                            // Comment text always goes through the marker conversion.
                            // CreateQuestion reverses it with ConvertToSymbolCharacters when the
                            // inspection is rebuilt from storage.
                            string commentText = ConvertFromSymbolCharacters(arrayFile.GetString("commentText"));
                            mutableQuestion.SetString("commentText", commentText);

                            var dictFiles = arrayFile.GetArray("files") == null ? new MutableArrayObject() : arrayFile.GetArray("files");
                            var mutableFileArray = dictFiles.ToMutable();

                            for (int k = 0; k < dictFiles.Count; k++)
                            {
                                // A failure on one file entry is swallowed and leaves that entry
                                // in the copy exactly as it was.
                                try
                                {
                                    var dictFile = dictFiles.GetDictionary(k);
                                    var mutableFile = dictFile.ToMutable();

                                    // Uploads a file when forced or when updatedId differs from
                                    // id. A new entry from CreateMediaInfo has updatedId "", so it
                                    // is uploaded; after success the copy's updatedId is set equal
                                    // to id.
                                    if (forceUpload || dictFile.GetString("id") != dictFile.GetString("updatedId"))
                                    {
                                        try
                                        {
                                            using (Stream stream = dictFile.GetBlob("content").ContentStream)
                                            {
                                                var filename = Constants.DocPrefix + qqi_Id.ToString() + suffix + "/" + dictFile.GetString("id") + "." + dictFile.GetString("fileExtension");

                                                var result =  AzureStorage.UploadFileAsync(
                                                        Constants.AzureQueueConnectionStringV2,
                                                        Constants.AzureInspectionContainer, 
                                                        filename,
                                                        stream).GetAwaiter().GetResult();

                                                stream.Close();
                                            }

                                            mutableFile.SetString("updatedId", dictFile.GetString("id"));
                                        }
                                        catch (Exception ex)
                                        {
                                            // The file's content is still removed below, so the
                                            // JSON lists the entry without its blob.
                                            uploadFailed = true;
                                        }
                                    }

                                    // Every entry loses its blob in the JSON copy, whether
                                    // uploaded now, earlier, or not at all.
                                    mutableFile.Remove("content");
                                    mutableFileArray.SetDictionary(k, mutableFile);
                                } catch (Exception ex)
                                {

                                }


                            }

                            mutableQuestion.SetArray("files", mutableFileArray);
                            mutableQuestionArray.SetDictionary(i, mutableQuestion);
                        }
                        catch (Exception ex)
                        {

                        }

                    }

                    // Uploads the signature blob on every call, unlike files, which depend on
                    // updatedId. The JSON copy keeps an empty string in its place.
                    // GetInspectorSignature reads that value as no signature, and
                    // CreateInspectionFromAzureStorage replaces it with the downloaded
                    // Signature.jpg.
                    if (doc.GetBlob("inspectorSignature") != null)
                    {
                        var filename = Constants.DocPrefix + qqi_Id.ToString() + suffix + "/" + "Signature.jpg";

                        var result =  AzureStorage.UploadFileAsync(
                            Constants.AzureQueueConnectionStringV2,
                            Constants.AzureInspectionContainer, 
                            filename,
                            doc.GetBlob("inspectorSignature").ContentStream).GetAwaiter().GetResult();

                        mutableDoc.SetString("inspectorSignature", "");
                    }


                    // Drops the "failedQuestions" array written by CopyFailedItems from the
                    // uploaded JSON.
                    if (mutableDoc.Contains("failedQuestions"))
                        mutableDoc.Remove("failedQuestions");

                    mutableDoc.SetArray("questions", mutableQuestionArray);

                    // Runs before the JSON upload, and only when no file upload failed. It reopens
                    // and saves the stored document with updatedId equal to id for every file,
                    // including entries on questions whose rewrite hit an error above.
                    if (!uploadFailed)
                        MarkFilesUploadedToAzureStorage(db, qqi_Id);

                    string serializedJson = JsonConvert.SerializeObject(mutableDoc);

                    // The JSON sits next to the files as DocPrefix+qqi_Id.json inside the suffixed
                    // folder; the file name itself carries no suffix.
                    using (var ms = new MemoryStream(Encoding.ASCII.GetBytes(serializedJson)))
                    {
                        var filename = Constants.DocPrefix + qqi_Id.ToString() + suffix + "/" + Constants.DocPrefix + qqi_Id.ToString() + ".json";

                        var result = AzureStorage.UploadFileAsync(
                            Constants.AzureQueueConnectionStringV2,
                            Constants.AzureInspectionContainer, 
                            filename,
                            ms).GetAwaiter().GetResult();

                        ms.Close();
                    }
                }

            }


        }

        /// <summary>
        /// Saves the stored inspection with each file's updatedId copied from its id.
        /// SaveJsonToAzureStorage then skips those files until a new id or a changed updatedId
        /// makes the two differ again. Blobs are kept. A missing document throws.
        /// </summary>
        public static void MarkFilesUploadedToAzureStorage(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Document not found!");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                    var mutableQuestionArray = arrayQuestions.ToMutable();

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        var arrayFile = arrayQuestions.GetDictionary(i);
                        var mutableQuestion = arrayFile.ToMutable();

                        var dictFiles = arrayFile.GetArray("files") == null ? new MutableArrayObject() : arrayFile.GetArray("files");
                        var mutableFileArray = dictFiles.ToMutable();

                        for (int k = 0; k < dictFiles.Count; k++)
                        {
                            var dictFile = dictFiles.GetDictionary(k);
                            var mutableFile = dictFile.ToMutable();


                            // Only entries that differ are changed, but every entry is written
                            // back into the mutable array.
                            if (dictFile.GetString("id") != dictFile.GetString("updatedId"))
                            {
                                mutableFile.SetString("updatedId", dictFile.GetString("id"));
                            }

                            mutableFileArray.SetDictionary(k, mutableFile);
                        }

                        mutableQuestion.SetArray("files", mutableFileArray);
                        mutableQuestionArray.SetDictionary(i, mutableQuestion);
                    }

                    mutableDoc.SetArray("questions", mutableQuestionArray);
                    // One save covers all questions, so the whole document is written even when no
                    // file needed changing.
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Works on the monitor document, whose id swaps DocPrefix for MonitorDocPrefix. A missing
        /// monitor document, or one whose status is "In Progress" (as SetToCompleteForMonitorDoc
        /// leaves it), is left alone. Otherwise "started" is set to true and saved.
        /// </summary>
        public static void SetToStartReplicationForDoc(Database db, string projectDocId)
        {
            // Expects the full inspection document id (DocPrefix plus qqi_Id), not the bare
            // number.
            using (var doc = db.GetDocument(projectDocId.Replace(Constants.DocPrefix, Constants.MonitorDocPrefix)))
            {
                if (doc == null)
                    return;

                if (doc.GetString("status") == "In Progress")
                    return;

                using (var mutableDoc = doc.ToMutable())
                {

                    mutableDoc.SetBoolean("started", true);
                    db.Save(mutableDoc);
                }

                // Blocks the calling thread for one second after the save, before the document
                // handle is released.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Returns true when any question in the first matching inspection has more non-deleted
        /// files than Constants.MaxImagesPerQuestion. With a limit of 10, eleven active files on
        /// one question is enough. The scan stops at the first such question.
        /// </summary>
        public static bool HaveTooManyImages(Database db, long qqi_Id)
        {
            bool tooManyImages = false;

            // Selects document ids so the full document can be opened below.
            using (var query = QueryBuilder.Select(Constants.DocIdResult, SelectResult.All())
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(qqi_Id)))))
            {
                var resultSet = query.Execute();
                var list = resultSet.ToList();

                foreach (var result in list)
                {
                    var docId = result.GetString("id");
                    var doc = db.GetDocument(docId);

                    var arrayQuestions = doc.GetArray("questions");

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        var arrayFile = arrayQuestions.GetDictionary(i);
                        var dictFiles = arrayFile.GetArray("files") == null ? new MutableArrayObject() : arrayFile.GetArray("files");
                        int actveFileCount = 0;
                        for (int k = 0; k < dictFiles.Count; k++)
                        {
                            // Entries without a "deleted" key read as false and count as active.
                            if (dictFiles[k]["deleted"].Boolean == false)
                                actveFileCount++;
                        }
                        if (actveFileCount > Constants.MaxImagesPerQuestion)
                        {
                            tooManyImages = true;
                            break;
                        }
                    }

                    // Only the first matching document is examined.
                    break;
                }
            }

            return tooManyImages;
        }

        /// <summary>
        /// Appends one longitude/latitude pair to the document's "geoLocations" array, creating the
        /// array when absent, and saves. A missing document shows a warning alert that is not
        /// awaited and returns without saving.
        /// </summary>
        public static void AddGeoLocation(Database db, string projectDocId, double longitude, double lattitude)
        {
            using (var doc = db.GetDocument(projectDocId))
            {
                if (doc == null)
                {
                    // AlertAsync is not awaited, so the method returns while the alert is still on
                    // screen.
                    UserDialogs.Instance.AlertAsync("Unable to find document to add Geo Location.", "Warning", "OK");
                    return;
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    var geoLocations = mutableDoc.GetArray("geoLocations") == null ? new MutableArrayObject() : mutableDoc.GetArray("geoLocations");

                    var geoLocation = new MutableDictionaryObject();
                    geoLocation.SetDouble("longitude", longitude);

                    // The stored key is spelled "lattitude"; anything reading these entries must
                    // use that exact name.
                    geoLocation.SetDouble("lattitude", lattitude);

                    geoLocations.AddDictionary(geoLocation);
                    mutableDoc.SetArray("geoLocations", geoLocations);
                    db.Save(mutableDoc);

                }
            }


        }

        /// <summary>
        /// Maps each section's qsi_Id to a SectionInfo holding only name, suffix, N/A, visibility
        /// and category. ProcessQuestionsInquiry and AreMandatoryOnSubmitCompletedAsync index this
        /// map with each question's qsi_Id.
        /// </summary>
        public static Dictionary<long, SectionInfo> GetSections(Database db, long qqi_Id)
        {

            var sections = new Dictionary<long, SectionInfo>();
            using (var query = QueryBuilder.Select(Constants.SectionResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(qqi_Id)))))
            {
                var resultSet = query.Execute();
                var list = resultSet.ToList();

                foreach (var result in list)
                {
                    var array = result.GetArray("sections");

                    for (int k = 0; k < array.Count; k++)
                    {
                        var section = array.GetDictionary(k);
                        // Dictionary.Add throws ArgumentException when two sections share a
                        // qsi_Id, including across several matching documents.
                        sections.Add(
                            section.GetLong("qsi_Id"),
                            new SectionInfo // not all fields are included !!!
                            {
                                SectionName = section.GetString("sectionName"),
                                SectionSuffix = section.GetString("sectionSuffix"),
                                NotApplicable = section.GetBoolean("na"),
                                IsVisible = section.GetBoolean("isVisible"),
                                SectionCategory = section.GetString("sectionCategory")

                            }
                        );

                    }
                }
            }

            return sections;

        }

        /// <summary>
        /// Makes one pass over the inspection's questions with two jobs. It collects the text of
        /// questions listed in project.FailedInspQuestions that are flagged itemFailed,
        /// inspectionFailed or failedInspectionByAnswer. It also decides whether every required
        /// question outside the submit view is complete. When FailedInspQuestions is empty, the
        /// scan stops at the first incomplete required question; otherwise it keeps going so that
        /// every failed question is collected.
        /// </summary>
        public static QuestionsInquiry ProcessQuestionsInquiry(Database db, ProjectListCellModel project)
        {
            var result = new QuestionsInquiry();
            // Assumed complete until a required question proves otherwise.
            result.ManadatoryQuestionsCompleted = true;
            using (var query = QueryBuilder.Select(Constants.QuestionResult, Constants.InspectorCategoryResult, Constants.SendToManagerResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(project.Qqi_Id)))))
            {
                var resultSet = query.Execute();
                var list = resultSet.ToList();
                // A question whose qsi_Id is missing from this map makes the lookup below throw
                // KeyNotFoundException.
                var sections = GetSections(db, project.Qqi_Id);

                foreach (var result1 in list)
                {
                    string inspectorCategory = result1.GetString("inspectorCategory");

                    var questions = result1.GetArray("questions");

                    for (int k = 0; k < questions.Count; k++)
                    {
                        var question = questions.GetDictionary(k);

                        int n = project.FailedInspQuestions.Count;
                        // Compares the question's qq_Id with every listed id, so a duplicate id in
                        // FailedInspQuestions adds the question text twice.
                        for (int m = 0; m < n; m++)
                        {
                            if (question.GetLong("qq_Id") == project.FailedInspQuestions[m])
                            {
                                if (question.GetBoolean("itemFailed") || question.GetBoolean("inspectionFailed") || question.GetBoolean("failedInspectionByAnswer"))
                                {
                                    result.FailedQuestions.Add(question.GetString("question"));
                                }

                            }
                        }

                        // Entries without "isQuestion" count as questions.
                        if (question.Contains("isQuestion") == false || question["isQuestion"].Boolean)
                        {
                            // Questions shown on the submit view are left to
                            // AreMandatoryOnSubmitCompletedAsync. A question is required when it
                            // is mandatory, or when requiredSTO is set and either sendToManager is
                            // true or inspectorCategory is neither "New" nor "Training" (&& binds
                            // tighter than ||). For example, requiredSTO with category "New" and
                            // no sendToManager is not required.
                            if (!question["showOnSubmitView"].Boolean)
                                if (question["mandatory"].Boolean || (question.Contains("requiredSTO") && question["requiredSTO"].Boolean && ((result1.Contains("sendToManager") && result1["sendToManager"].Boolean) || !(result1["inspectorCategory"].String == "New") && !(result1["inspectorCategory"].String == "Training"))))
                                {
                                    var qsi_Id = question["qsi_Id"].Long;

                                    // Questions in an N/A section, or marked N/A themselves, are
                                    // skipped.
                                    if (!sections[qsi_Id].NotApplicable && !question["na"].Boolean)
                                    {
                                        // A required attachment with no file entries makes the
                                        // question incomplete whatever its incomplete flag.
                                        // Deleted entries still count as files here.
                                        if (question["requireAttachment"].Boolean)
                                        {
                                            if ((question.GetArray("files")?.Count ?? 0) <= 0)
                                            {
                                                result.ManadatoryQuestionsCompleted = false;
                                                // break leaves only the question loop; any further
                                                // query result is still scanned. continue skips the
                                                // incomplete test, since this question's outcome is
                                                // already known.
                                                if (n <= 0)
                                                    break; // if not counting, don't move forward
                                                else
                                                    continue;
                                            }
                                        }

                                        // A missing "incomplete" key counts as incomplete.
                                        if (question.Contains("incomplete") == false || question["incomplete"].Boolean)
                                        {
                                            result.ManadatoryQuestionsCompleted = false;
                                            if (n <= 0)
                                                break; // if not counting, don't move forward
                                        }

                                    }
                                }


                        }

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs synchronously and returns false at the first required question that is shown on the
        /// submit view, lies in a non-N/A section, is not N/A itself, and is incomplete or has no
        /// "incomplete" key. The required rule is the same as in ProcessQuestionsInquiry, but
        /// attachments are not checked.
        /// </summary>
        public static bool AreMandatoryOnSubmitCompletedAsync(Database db, long qqi_Id)
        {
            bool result = true;

            using (var query = QueryBuilder.Select(Constants.QuestionResult, Constants.InspectorCategoryResult, Constants.SendToManagerResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(qqi_Id)))))
            {
                var resultSet = query.Execute();
                var list = resultSet.ToList();
                var sections = GetSections(db, qqi_Id);

                foreach (var result1 in list)
                {
                    var questions = result1.GetArray("questions");

                    for (int k = 0; k < questions.Count; k++)
                    {
                        var question = questions.GetDictionary(k);

                        if (question.Contains("isQuestion") == false || question["isQuestion"].Boolean)
                        {
                            // The reverse of the filter in ProcessQuestionsInquiry: only questions
                            // with showOnSubmitView set are considered here.
                            if (question["showOnSubmitView"].Boolean)
                                if (question["mandatory"].Boolean || (question.Contains("requiredSTO") && question["requiredSTO"].Boolean && ((result1.Contains("sendToManager") && result1["sendToManager"].Boolean) || !(result1["inspectorCategory"].String == "New") && !(result1["inspectorCategory"].String == "Training"))))
                                {
                                    var qsi_Id = question["qsi_Id"].Long;

                                    if (!sections[qsi_Id].NotApplicable && !question["na"].Boolean)
                                    {
                                        if (question.Contains("incomplete") == false || question["incomplete"].Boolean)
                                        {
                                            result = false;
                                            // Exits the question loop. Later query results may
                                            // still be scanned, but nothing sets the result back
                                            // to true.
                                            break;
                                        }
                                    }
                                }


                        }

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Splits srcString on Constants.ArrayDelimiter and returns true when any part parses as an
        /// integer equal to selection. Parts that do not parse are ignored, and a null or empty
        /// srcString gives false.
        /// </summary>
        public static bool IsItemOf(int selection, string srcString)
        {
            if (string.IsNullOrEmpty(srcString))
                return false;

            var array = srcString.Split(Constants.ArrayDelimiter, StringSplitOptions.None);

            foreach (var item in array)
            {
                if (int.TryParse(item, out int number))
                    if (number == selection)
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Uses an exact, case-sensitive string match against each part. Parts are not trimmed, so
        /// a part with a surrounding space never matches. SetFailedInspectionForQuestion relies on
        /// this overload.
        /// </summary>
        public static bool IsItemOf(string selection, string srcString)
        {
            if (string.IsNullOrEmpty(srcString))
                return false;

            var array = srcString.Split(Constants.ArrayDelimiter, StringSplitOptions.None);

            foreach (var item in array)
            {
                if (selection == item)
                    return true;

            }

            return false;
        }

        /// <summary>
        /// Parses parts with float.TryParse under the current culture and compares them with ==, so
        /// the answer must equal the parsed value exactly.
        /// </summary>
        public static bool IsItemOf(float answer, string srcString)
        {
            if (string.IsNullOrEmpty(srcString))
                return false;

            var array = srcString.Split(Constants.ArrayDelimiter, StringSplitOptions.None);

            foreach (var item in array)
            {
                if (float.TryParse(item, out float value))
                    if (value == answer)
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an SfPopupLayout with a white background whose popup view shows only the given
        /// template at the requested size, with no header, footer or close button. Any way to
        /// dismiss it has to come from the template or the caller.
        /// </summary>
        public static SfPopupLayout CreatePopupLayout(DataTemplate template, double width, double height)
        {
            var popup = new SfPopupLayout();
            popup.BackgroundColor = Color.White;
            popup.PopupView.ContentTemplate = template;
            popup.PopupView.WidthRequest = width;
            popup.PopupView.HeightRequest = height;
            popup.PopupView.ShowCloseButton = false;
            popup.PopupView.ShowFooter = false;
            popup.PopupView.ShowHeader = false;
            return popup;
        }

        /// <summary>
        /// Returns a MenuButtonItem typed as Button: left-aligned blue text on a transparent
        /// background with no padding or margin, sized from the menu constants.
        /// </summary>
        public static Button CreatePopupButton(string text)
        {
            var menuItem = new MenuButtonItem();
            menuItem.Text = text;
            menuItem.FontSize = Constants.MenuButtonFontSize;
            menuItem.HeightRequest = Constants.MenuButtonHeight;
            menuItem.TextColor = Color.Blue;
            menuItem.BackgroundColor = Color.Transparent;
            menuItem.HorizontalOptions = LayoutOptions.Start;
            menuItem.HorizontalContentAlignment = TextAlignment.Start;
            menuItem.WidthRequest = Constants.MainMenuWidth;
            menuItem.Padding = new Thickness(0);
            menuItem.Margin = new Thickness(0);
            return menuItem;
        }

        /// <summary>
        /// Label counterpart of CreatePopupButton, vertically centered and expanding horizontally.
        /// It uses MenuLabelFontSize rather than MenuButtonFontSize.
        /// </summary>
        public static Label CreatePopupLabel(string text)
        {
            var label = new Label();
            label.Text = text;
            label.FontSize = Constants.MenuLabelFontSize;
            label.HeightRequest = Constants.MenuButtonHeight;
            label.TextColor = Color.Blue;
            label.BackgroundColor = Color.Transparent;
            label.VerticalTextAlignment = TextAlignment.Center;
            label.HorizontalOptions = LayoutOptions.StartAndExpand;
            return label;
        }

        /// <summary>
        /// HyperlinkLabel with the same menu sizing and colour as CreatePopupButton. It carries url
        /// and shows no text decoration.
        /// </summary>
        public static HyperlinkLabel CreatePopupHyperlinkLabel(string text, string url)
        {
            var label = new HyperlinkLabel();
            label.Text = text;
            label.FontSize = Constants.MenuButtonFontSize;
            label.HeightRequest = Constants.MenuButtonHeight;
            label.TextColor = Color.Blue;
            label.BackgroundColor = Color.Transparent;
            label.HorizontalOptions = LayoutOptions.StartAndExpand;
            label.Url = url;
            label.TextDecorations = TextDecorations.None;
            label.HorizontalTextAlignment = TextAlignment.Start;

            return label;
        }

        /// <summary>
        /// Vertical stack for popup content with margin (5, 15, 5, 5) and padding 15 on the left
        /// and 10 on top.
        /// </summary>
        public static StackLayout CreatePopupStackLayout()
        {
            StackLayout stack = new StackLayout();
            stack.Orientation = StackOrientation.Vertical;
            stack.Margin = new Thickness(5, 15, 5, 5);
            stack.Padding = new Thickness(15, 10, 0, 0);
            stack.HorizontalOptions = LayoutOptions.StartAndExpand;

            return stack;

        }

        /// <summary>
        /// Sends one HTML message to a single recipient through the configured SMTP host, port and
        /// account, with SSL on and default credentials off. Send is synchronous, and any SMTP
        /// failure propagates to the caller.
        /// </summary>
        public static void SendEmail(string recipient, string subject, string body, List<LinkedResource> linkedResource)
        {
            MailMessage mailMessage = new MailMessage();
            SmtpClient smtpClient = new SmtpClient(Constants.SmtpServer);

            mailMessage.From = new MailAddress(Constants.EmailSender);
            mailMessage.To.Add(recipient);
            mailMessage.Subject = subject;
            mailMessage.BodyEncoding = Encoding.UTF8;
            mailMessage.IsBodyHtml = true;

            // The body goes only into this text/html alternate view; MailMessage.Body itself is
            // left unset.
            AlternateView htmlView = AlternateView.CreateAlternateViewFromString(body, null, "text/html");


            mailMessage.AlternateViews.Add(htmlView);

            smtpClient.Port = Constants.SmtpPort;
            smtpClient.Host = Constants.SmtpServer;
            smtpClient.EnableSsl = true;
            smtpClient.UseDefaultCredentials = false;
            smtpClient.Credentials = new System.Net.NetworkCredential(Constants.SmtpUser, Constants.SmtpUserPassword);
            smtpClient.Send(mailMessage);
        }

        /// <summary>
        /// The subject is just the "{15}" placeholder, which MapTradeSummaryData fills from map
        /// entry 15.
        /// </summary>
        public static string TradeSummaryEmailSubjectTemplate()
        {
            return "{15}";
        }

        /// <summary>
        /// Returns the HTML top of the trade summary email with numbered placeholders such as {13}
        /// and {4}. MapTradeSummaryData fills them later from the map built by
        /// PopulateTradeSummaryData. The trade tables from GetTradeDetailedContent are appended
        /// after this text by the caller.
        /// </summary>
        public static string TradeSummaryEmailBodyTemplate(DateTime inspectionDate)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine("<div>IXLEDEX Builder Services automated processing system has just processed an inspection report.</div>");
            sb.AppendLine("<hr>");
            sb.AppendLine("<div><h1 style=\"width: 100 %; border-bottom: 2px solid black; padding-bottom: 10px; margin-top: 10px\">Inspection Information</h1></div>");

            sb.AppendLine("<div><label>Lot: </label> {13}</div>");
            sb.AppendLine("<div><label>Address: </label> {4}, {5}, {7}</div>");
            sb.AppendLine("<div><label>Plan: </label> {8}</div>");
            sb.AppendLine("<div><label>Subdivision: </label> {3}</div>");
            sb.AppendLine("<div><label>Builder: </label> {10}</div>");
            sb.AppendLine("<div><label>Superintendent: </label> {9}</div>");
            sb.AppendLine("<div><label>Inspector: </label> {14}</div>");
            sb.AppendLine("<div><label>Type: </label> {1}</div>");
            // The date is written in directly as MM/dd/yyyy rather than through a placeholder, so
            // it is neither HTML-encoded nor replaced later.
            sb.AppendLine("<div><label>Date: </label> " + inspectionDate.ToString("MM/dd/yyyy") + "</div>");
            sb.AppendLine("<div><label>Reinspect: </label> {11}</div>");
            sb.AppendLine("<div><label>Insp Number: </label> {12}</div>");

            sb.AppendLine("<div><h1 style=\"width: 100 %; border-bottom: 2px solid black; padding-bottom: 10px; margin-top: 40px\">Trade Summary</h1></div>");
            //table start
            sb.AppendLine("<div>");

            sb.AppendLine("<div>");

            return sb.ToString();
        }

        /// <summary>
        /// Renders the trade records as HTML. After list.Sort(), a bold trade heading and a new
        /// table start whenever TradeName differs from the previous record. Each record adds a row
        /// with description, status, section name and comment, all HTML-encoded. For records of
        /// trades A, A, B it writes heading A, two rows, a closing tag, heading B, one row and a
        /// closing tag.
        /// </summary>
        public static string GetTradeDetailedContent(Database db, long qqi_Id, InspectionTradeList<InspectionTradeDataModel> list, List<LinkedResource> linkedResources)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();


            // Grouping depends on the order Sort leaves; records of one trade that are not
            // adjacent produce separate headings.
            list.Sort();
            string lastTradeName = String.Empty;
            foreach (var record in list)
            {
                if (record.TradeName != lastTradeName)
                {
                    // The builder's length serves as the "a table is open" flag, so nothing is
                    // closed before the first heading.
                    if (sb.Length > 0)
                        sb.Append("</table>");

                    sb.Append("<label><b>" + System.Net.WebUtility.HtmlEncode(record.TradeName) + "</b></label>");
                    sb.Append("<table style=\"width: 100%; border - collapse:collapse; border: 1px solid black; margin: 2px auto 20px;\">");
                }

                // GetCustomerSectionName opens the inspection document once for each row.
                sb.Append("<tr><td style=\"padding: 4px\">" + System.Net.WebUtility.HtmlEncode(record.Description) + " - " + System.Net.WebUtility.HtmlEncode(record.Status) + " (" + System.Net.WebUtility.HtmlEncode(GetCustomerSectionName(db, Constants.DocPrefix + qqi_Id.ToString(), record.Qsi_Id)) + ")" +
                                "<br /> Comment: " + System.Net.WebUtility.HtmlEncode(record.Comment) + "</td></tr>");

                lastTradeName = record.TradeName;
            }

            if (sb.Length > 0)
                sb.Append("</table>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns sectionName plus sectionSuffix (when present) of the first section with the
        /// given qsi_Id, or an empty string when none matches.
        /// </summary>
        private static string GetCustomerSectionName(Database db, string docId, long qsi_Id)
        {
            using (var doc = db.GetDocument(docId))
            {
                var arraySections = doc.GetArray("sections");

                for (int i = 0; i < arraySections.Count; i++)
                {
                    if (arraySections[i]["qsi_Id"].Long == qsi_Id)
                    {
                        var dictSection = arraySections[i].Dictionary;
                        return dictSection.GetString("sectionName") + (dictSection.Contains("sectionSuffix") ? dictSection.GetString("sectionSuffix") : "");
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps only ASCII digits, letters, '.' and '_', so "A-1 b.c" becomes "A1b.c". A null str
        /// throws, because foreach needs a string.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns one HTML table row per file of the first question whose qqii_Id matches, each
        /// embedding the bytes as a base64 data URI labelled image/jpg. Every entry is included,
        /// with no check of its deleted flag or extension. Each blob is loaded whole into memory.
        /// </summary>
        public static string GetTradeSummaryImages(Database db, long qqi_Id, long qqii_Id, List<LinkedResource> linkResources)
        {
            StringBuilder sb = new StringBuilder();

            using (var query = QueryBuilder.Select(Constants.QuestionResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(qqi_Id)))))
            {
                var resultSet = query.Execute();
                var list = resultSet.ToList();
                foreach (var result in list)
                {
                    var questions = result.GetArray("questions");

                    for (int k = 0; k < questions.Count; k++)
                    {
                        var question = questions[k].Dictionary;

                        if (question["qqii_Id"].Long == qqii_Id)
                        {
                            var images = question.GetArray("files");
                            for (int i = 0; i < images.Count; i++)
                            {
                                // A file entry without a content blob makes Content unreachable
                                // and throws out of the method.
                                var imageDoc = images[i]["content"].Blob;
                                var imageBytes = imageDoc.Content;

                                sb.AppendLine("<tr><td style=\"padding: 4px\"><br/><img src='data:image/jpg;base64," + System.Convert.ToBase64String(imageBytes) + "'></td></tr>");
                            }

                            break;
                        }


                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the answer string of the first question with the given qq_Id, or an empty string
        /// when no question matches.
        /// </summary>
        public static string GetQuestionAnswerData(Database db, long qqi_Id, long questionId)
        {
            string result = string.Empty;

            using (var query = QueryBuilder.Select(Constants.QuestionResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(qqi_Id)))))
            {
                var resultSet = query.Execute();
                var list = resultSet.ToList();
                foreach (var result1 in list)
                {
                    var questions = result1.GetArray("questions");

                    for (int k = 0; k < questions.Count; k++)
                    {
                        var question = questions[k].Dictionary;

                        if (question["qq_Id"].Long == questionId)
                        {
                            result = question["answer"].String;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills keys 1 to 15 with the answers of fixed question ids through GetQuestionAnswerData,
        /// one database query per key. Key 16 holds scoreWithValue formatted "N1", so 87.24 becomes
        /// "87.2" under a culture using '.'. The keys match the {n} placeholders in
        /// TradeSummaryEmailSubjectTemplate and TradeSummaryEmailBodyTemplate.
        /// </summary>
        public static Dictionary<long, string> PopulateTradeSummaryData(Database db, long qqi_Id, double scoreWithValue)
        {
            Dictionary<long, string> tradeSummaryMap = new Dictionary<long, string>();
            tradeSummaryMap.Add(1, GetQuestionAnswerData(db, qqi_Id, 4495));
            tradeSummaryMap.Add(2, GetQuestionAnswerData(db, qqi_Id, 941));
            tradeSummaryMap.Add(3, GetQuestionAnswerData(db, qqi_Id, 942));
            tradeSummaryMap.Add(4, GetQuestionAnswerData(db, qqi_Id, 943));
            tradeSummaryMap.Add(5, GetQuestionAnswerData(db, qqi_Id, 944));
            tradeSummaryMap.Add(6, GetQuestionAnswerData(db, qqi_Id, 945));
            tradeSummaryMap.Add(7, GetQuestionAnswerData(db, qqi_Id, 946));
            tradeSummaryMap.Add(8, GetQuestionAnswerData(db, qqi_Id, 947));
            tradeSummaryMap.Add(9, GetQuestionAnswerData(db, qqi_Id, 948));
            // Key 10 alone is reduced to letters, digits, '.' and '_' by RemoveSpecialCharacters,
            // which throws if the answer comes back null.
            tradeSummaryMap.Add(10, RemoveSpecialCharacters(GetQuestionAnswerData(db, qqi_Id, 1339)));
            tradeSummaryMap.Add(11, GetQuestionAnswerData(db, qqi_Id, 1348));
            tradeSummaryMap.Add(12, GetQuestionAnswerData(db, qqi_Id, 4498));
            tradeSummaryMap.Add(13, GetQuestionAnswerData(db, qqi_Id, 4494));
            tradeSummaryMap.Add(14, GetQuestionAnswerData(db, qqi_Id, 4496));
            tradeSummaryMap.Add(15, GetQuestionAnswerData(db, qqi_Id, 4497));
            // N1 adds group separators for the current culture, so 1234.5 becomes "1,234.5" where
            // ',' groups thousands.
            tradeSummaryMap.Add(16, scoreWithValue.ToString("N1"));
            return tradeSummaryMap;
        }

        /// <summary>
        /// Replaces each "{key}" token with its value. Because the braces are part of the token,
        /// key 1 replaces "{1}" but leaves "{13}" alone. A null value removes the token, as
        /// string.Replace does with a null replacement. Placeholders without a key stay in the
        /// text.
        /// </summary>
        public static string MapTradeSummaryData(Database db, long qqi_Id, string template, Dictionary<long, string> tradeSummaryMapping)
        {
            string content = template;

            foreach (var kvp in tradeSummaryMapping)
            {
                content = content.Replace("{" + kvp.Key.ToString() + "}", kvp.Value);
            }

            return content;
        }

        /// <summary>
        /// Builds one trade record per non-N/A question that either has a choice answer at index 2
        /// or 3 of its display list, using that display text as status, or is flagged itemFailed,
        /// with status "Failed". A question that matches the first rule is not tested against the
        /// second, so it is never listed twice.
        /// </summary>
        public static InspectionTradeList<InspectionTradeDataModel> GetTradeDetailedData(Database db, long qqi_Id)
        {
            var list = new InspectionTradeList<InspectionTradeDataModel>();
            using (var query = QueryBuilder.Select(Constants.QuestionResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(qqi_Id)))))
            {
                var resultSet = query.Execute();
                var records = resultSet.ToList();
                foreach (var result in records)
                {
                    var questions = result.GetArray("questions");

                    for (int k = 0; k < questions.Count; k++)
                    {

                        var question = questions[k].Dictionary;

                        if (!question["na"].Boolean)
                        {
                            string comment = question.GetString("commentText") ?? "";

                            if (question["answerControl"].String == "Radio" || question["answerControl"].String == "Dropdown" || question["answerControl"].String == "DropdownWithOther")
                            {
                                // A choice control's answer is an index into
                                // answerControlDisplayList. With answer 2 and four entries the
                                // status is displayList[2]. With only two entries the index is out
                                // of range, and only the itemFailed rule can still add the
                                // question.
                                long answer = question["answer"].Long;
                                var displayList = question["answerControlDisplayList"].Array == null ? new MutableArrayObject() : question["answerControlDisplayList"].Array;
                                if (answer < displayList.Count)
                                {
                                    // Only indexes 2 and 3 produce a record here; other answers
                                    // fall through to the itemFailed test.
                                    if (answer == 2 || answer == 3)
                                    {
                                        var record = new InspectionTradeDataModel
                                        {
                                            Qqii_Id = question.GetLong("qqii_Id"),
                                            TradeName = question.GetString("party"),
                                            Description = question.GetString("question"),
                                            Status = displayList[(int)answer].String,
                                            Comment = comment,
                                            Qsi_Id = question.GetLong("qsi_Id"),
                                            HasImages = false
                                        };

                                        list.Add(record);
                                        // continue skips the itemFailed test so the question is
                                        // not added a second time as "Failed".
                                        continue;
                                    }
                                }

                            }
                            // A missing itemFailed key counts as not failed.
                            if (question.Contains("itemFailed") && question["itemFailed"].Boolean)
                            {
                                var record = new InspectionTradeDataModel
                                {
                                    Qqii_Id = question.GetLong("qqii_Id"),
                                    TradeName = question.GetString("party"),
                                    Description = question.GetString("question"),
                                    Status = "Failed",
                                    Comment = comment,
                                    Qsi_Id = question.GetLong("qsi_Id"),
                                    HasImages = false
                                };

                                list.Add(record);
                            }
                        }

                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Opens the device's SMS composer with the text and recipients through Xamarin.Essentials.
        /// The task is not awaited, so the method returns without waiting for the composer.
        /// </summary>
        public static void SendSMS(string[] recipients, string msgText)
        {
            var message = new Xamarin.Essentials.SmsMessage(msgText, recipients);
            Sms.ComposeAsync(message).GetAwaiter();
        }

        /// <summary>
        /// Sends msgText from Constants.TwilioFromPhone to each recipient in turn through the
        /// Twilio REST API. Returns an empty string when every message was created, or the first
        /// exception's message otherwise. Recipients before the failure have already received the
        /// text.
        /// </summary>
        public static string SendSMSViaTwilio(string[] recipients, string msgText)
        {
            string result;

            try
            {
                // Account SID and Auth Token can be found in the Twilio console.
                TwilioClient.Init(Constants.TwilioAccountSid, Constants.TwilioAuthToken);

                // Recipients are sent one by one in array order; a number the API rejects ends the
                // loop through the catch below.
                foreach (var recipient in recipients)
                {
                    var toPhone = recipient;
                    var fromPhone = Constants.TwilioFromPhone;
                    var body = msgText;

                    MessageResource message = MessageResource.Create(
                        new PhoneNumber(toPhone),
                        from: new PhoneNumber(fromPhone),
                        body: body
                    );
                }

                result = string.Empty;
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns the signature blob bytes, or null when the document or the "inspectorSignature"
        /// property is missing.
        /// </summary>
        public static byte[] GetCurrentSignature(Database db, string docId)
        {
            byte[] content = null;

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    return null;
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    if (doc.Contains("inspectorSignature"))
                    {
                        content = doc.GetBlob("inspectorSignature").Content;
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Counts non-deleted entries whose extension is not "pdf". The comparison is
        /// case-sensitive, so an entry with "PDF" counts as an image.
        /// </summary>
        public static int GetActiveImageCount(Collection<MediaInfo> images)
        {
            int count = 0;

            foreach (var img in images)
                if (!img.Deleted)
                    if (img.FileExtension != "pdf")
                        count++;

            return count;
        }

        /// <summary>
        /// Counts non-deleted entries whose extension is exactly "pdf". GetActivePdfFileCount
        /// applies the same test.
        /// </summary>
        public static int GetActivePdfCount(Collection<MediaInfo> images)
        {
            int count = 0;

            foreach (var img in images)
                if (!img.Deleted)
                    if (img.FileExtension == "pdf")
                        count++;

            return count;
        }

        /// <summary>
        /// Returns the index of the last entry whose Filename matches, or -1 when none does. The
        /// loop never stops early, so for names [a, b, a] and "a" it returns 2.
        /// </summary>
        public static int GetImageIndexByFilename(Collection<MediaInfo> images, string filename)
        {
            int imageIndex = -1;

            for (int i = 0; i < images.Count; i++) 
                if (images[i].Filename == filename)
                    imageIndex = i;

            return imageIndex;
        }

        /// <summary>
        /// Gives the same count as GetActivePdfCount.
        /// </summary>
        public static int GetActivePdfFileCount(Collection<MediaInfo> images)
        {
            int count = 0;

            foreach (var img in images)
                if (!img.Deleted)
                    if (img.FileExtension == "pdf")
                        count++;

            return count;
        }

        /// <summary>
        /// Returns the bytes of a one-page PDF whose only drawing is an empty string in 20 pt
        /// Helvetica at the origin.
        /// </summary>
        public static byte[] CreateBlankPdf()
        {
            using (PdfDocument pdfDocument = new PdfDocument())
            {
                PdfPage page = pdfDocument.Pages.Add();
                PdfGraphics graphics = page.Graphics;

                graphics.DrawString("", new PdfStandardFont(PdfFontFamily.Helvetica, 20),
                                PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, 0));


                //Creating the stream object
                MemoryStream stream = new MemoryStream();
                //Save the document into stream
                pdfDocument.Save(stream);
                //Close the document.
                pdfDocument.Close(true);
                // MemoryStream.ToArray works even after the stream is closed, so the bytes are
                // still available after pdfDocument.Close(true).
                return stream.ToArray();
            }

        }

        /// <summary>
        /// Applies one MediaInfo change to the files of the first question whose qqii_Id matches,
        /// based on selectedImage.Mode. "insert" appends a new entry with the content as a blob.
        /// "delete" flags the first entry with the same id as deleted. "update" sets updatedId and
        /// tag and, unless TagUpdateOnly is set, replaces the content. The document is saved at
        /// that first match; with no matching question nothing is saved, and a missing document
        /// throws.
        /// </summary>
        public static void SaveQuestionImages(CouchbaseContext session, string docId, long qqii_Id, MediaInfo selectedImage)
        {
            using (var doc = session.DocDatabase.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not save image documents.");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    var arrayQuestions = doc.GetArray("questions");
                    var mutableQuestionArray = arrayQuestions.ToMutable();

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        if (qqii_Id == arrayQuestions[i]["qqii_Id"].Long)
                        {
                            var questionSource = arrayQuestions[i].Dictionary;
                            var mutableQuestion = questionSource.ToMutable();

                            // Read from the mutable question, so changes go straight into its
                            // files array. A question without files starts a new array.
                            var imagesArray = mutableQuestion.GetArray("files");

                            if (imagesArray == null)
                                imagesArray = new MutableArrayObject();

                            switch (selectedImage.Mode)
                            {
                                case "insert":
                                    var mutableDict = new MutableDictionaryObject();
                                    mutableDict.SetString("id", selectedImage.Id);
                                    mutableDict.SetString("updatedId", selectedImage.UpdatedId);
                                    mutableDict.SetString("fileExtension", selectedImage.FileExtension);
                                    mutableDict.SetString("filename", selectedImage.Filename);
                                    mutableDict.SetString("tag", selectedImage.Tag);
                                    mutableDict.SetBoolean("isTakenPhoto", selectedImage.IsTakenPhoto);
                                    mutableDict.SetDouble("geoLocX", selectedImage.GeoLocX);
                                    mutableDict.SetDouble("geoLocY", selectedImage.GeoLocY);
                                    mutableDict.SetDate("timestamp", selectedImage.Timestamp);
                                    // A fresh GUID is stored here, not the FilePathId the
                                    // MediaInfo already carries.
                                    mutableDict.SetString("filePathId", Guid.NewGuid().ToString());

                                    // The first Blob argument is stored as the content type.
                                    // GetQuestionImages reads back only the bytes.
                                    var blob = new Blob("mine", selectedImage.Content);
                                    mutableDict.SetBlob("content", blob);
                                    imagesArray.AddDictionary(mutableDict);
                                    break;
                                // Deletion is soft: the entry and its blob stay, marked deleted,
                                // and counters such as GetActiveImageCount and HaveTooManyImages
                                // skip it.
                                case "delete":
                                    for (int k = 0; k < imagesArray.Count; k++)
                                    {
                                        if (imagesArray.GetDictionary(k)["id"].String == selectedImage.Id)
                                        {
                                            MutableDictionaryObject itemdeleted = imagesArray.GetDictionary(k);
                                            itemdeleted.SetBoolean("deleted", true);
                                            imagesArray.SetDictionary(k, itemdeleted);
                                            break;
                                        }

                                    }
                                    break;
                                case "update":
                                    for (int k = 0; k < imagesArray.Count; k++)
                                    {
                                        if (imagesArray.GetDictionary(k)["id"].String == selectedImage.Id)
                                        {
                                            MutableDictionaryObject itemUpdated = imagesArray.GetDictionary(k);
                                            // With TagUpdateOnly set, the stored blob is kept and
                                            // only the metadata below changes.
                                            if (!selectedImage.TagUpdateOnly)
                                            {
                                                var blobUpdated = new Blob("mine", selectedImage.Content);
                                                itemUpdated.SetBlob("content", blobUpdated);
                                            }
                                            // The caller's UpdatedId decides whether
                                            // SaveJsonToAzureStorage treats the file as uploaded:
                                            // equal to id means skip, different means upload
                                            // again.
                                            itemUpdated.SetString("updatedId", selectedImage.UpdatedId);
                                            itemUpdated.SetString("tag", selectedImage.Tag);
                                            imagesArray.SetDictionary(k, itemUpdated);
                                            break;
                                        }

                                    }
                                    break;
                            }




                            mutableQuestion.SetArray("files", imagesArray);
                            mutableQuestionArray.SetDictionary(i, mutableQuestion);
                            mutableDoc.SetArray("questions", mutableQuestionArray);

                            // An unrecognised mode falls through the switch, and the files are
                            // saved back unchanged.
                            session.DocDatabase.Save(mutableDoc);
                            return;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads every file entry of each question with a matching qqii_Id as MediaInfo in "update"
        /// mode, deleted entries included, so later saves through SaveQuestionImages change the
        /// existing entry by id. Content is read fully into memory. A missing document throws.
        /// </summary>
        public static ObservableCollection<MediaInfo> GetQuestionImages(CouchbaseContext session, string docId, long qqii_Id, QuestionCellModel parent)
        {
            var images = new ObservableCollection<MediaInfo>();

            using (var doc = session.DocDatabase.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not open image documents.");
                }

                var arrayQuestions = doc.GetArray("questions");

                for (int i = 0; i < arrayQuestions.Count; i++)
                {
                    if (qqii_Id == arrayQuestions[i]["qqii_Id"].Long)
                    {
                        var arrayImages = arrayQuestions[i]["files"].Array;

                        if (arrayImages != null)
                        {
                            for (int k = 0; k < arrayImages.Count; k++)
                            {
                                var imageDoc = arrayImages.GetDictionary(k);

                                // A missing "deleted" key means not deleted. Timestamp takes
                                // DateTimeOffset.DateTime, which drops the stored offset.
                                var image = new MediaInfo
                                {
                                    Id = imageDoc["id"].String,
                                    FileExtension = imageDoc["fileExtension"].String,
                                    Content = imageDoc["content"].Blob.Content,
                                    Parent = parent,
                                    DisableIncomingEvent = true,
                                    Filename = imageDoc["filename"].String,
                                    Tag = imageDoc["tag"].String,
                                    Mode = "update",
                                    IsTakenPhoto = imageDoc["isTakenPhoto"].Boolean,
                                    GeoLocX = imageDoc["geoLocX"].Double,
                                    GeoLocY = imageDoc["geoLocY"].Double,
                                    Timestamp = imageDoc["timestamp"].Date.DateTime,
                                    FilePathId = imageDoc["filePathId"].String,
                                    Deleted = imageDoc.Contains("deleted") ? imageDoc["deleted"].Boolean : false
                                };

                                images.Add(image);
                            }
                        }
                    }
                }
            }

            return images;

        }

        /// <summary>
        /// Returns the signature bytes unless the property is missing or holds the empty string.
        /// Throws when the document is missing.
        /// </summary>
        public static byte[] GetInspectorSignature(Database db, string docId)
        {
            byte[] content = null;

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not get inspector signature.");
                }

                // A stored blob is not the empty string, so it passes this test and is read below;
                // an explicit "" means no signature.
                if (doc.Contains("inspectorSignature") && doc["inspectorSignature"].String != "")
                {
                    content = doc.GetBlob("inspectorSignature").Content;
                }

            }

            return content;
        }

        /// <summary>
        /// Stores content as the signature blob after ConvertPNGToJPEG has turned transparent
        /// pixels white and re-encoded the image as JPEG, matching the Signature.jpg name used for
        /// uploads. Throws when the document is missing.
        /// </summary>
        public static void SaveInspectorSignature(Database db, string docId, byte[] content)
        {
            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not save inspector signature.");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    // ConvertPNGToJPEG relies on Android bitmap types, so this call works only
                    // where those are available.
                    var blob = new Blob("mine", ConvertPNGToJPEG(content));
                    mutableDoc.SetBlob("inspectorSignature", blob);
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Fills the ref values only when the document has "managerEmail"; otherwise the caller's
        /// values stay as passed. Throws when the document is missing.
        /// </summary>
        public static void GetMyManager(Database db, string docId, ref string managerEmail, ref string managerQueue, ref string managerPhone)
        {
            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not get manager.");
                }

                if (doc.Contains("managerEmail"))
                {
                    managerEmail = doc.GetString("managerEmail");
                    managerQueue = doc.Contains("managerQueue") ? doc.GetString("managerQueue") : "";
                    managerPhone = doc.GetString("managerPhone");
                }
            }
        }

        /// <summary>
        /// Performs the same manager lookup as GetMyManager and also sets fontSize.
        /// </summary>
        public static void GetUserPreferences(Database db, string docId, ref string managerEmail, ref string managerQueue, ref string managerPhone, ref double fontSize)
        {
            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not user preferences.");
                }

                if (doc.Contains("managerEmail"))
                {
                    managerEmail = doc.GetString("managerEmail");
                    managerQueue = doc.Contains("managerQueue") ? doc.GetString("managerQueue") : "";
                    managerPhone = doc.GetString("managerPhone");
                }

                // fontSize always receives a value: the stored textFontSize, or
                // Constants.DefaultTextFontSize when absent.
                fontSize = doc.Contains("textFontSize") ? doc.GetDouble("textFontSize") : Constants.DefaultTextFontSize;
            }
        }

        /// <summary>
        /// Overwrites all three manager properties at once, even with null or empty values. Throws
        /// when the document is missing.
        /// </summary>
        public static void SaveMyManager(Database db, string docId, string managerEmail, string managerQueue, string managerPhone)
        {
            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not save manager.");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    mutableDoc.SetString("managerEmail", managerEmail);
                    mutableDoc.SetString("managerQueue", managerQueue);
                    mutableDoc.SetString("managerPhone", managerPhone);
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Overwrites textFontSize, which GetUserPreferences reads back. Throws when the document
        /// is missing.
        /// </summary>
        public static void SaveTextFontSize(Database db, string docId, double textFontSize)
        {
            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not save font size.");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    mutableDoc.SetDouble("textFontSize", textFontSize);
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Overwrites rowHeight. Throws when the document is missing.
        /// </summary>
        public static void SaveRowHeight(Database db, string docId, double rowHeight)
        {
            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not save row height.");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    mutableDoc.SetDouble("rowHeight", rowHeight);
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Sets a boolean under whatever property name the caller passes, so any flag can be stored
        /// this way. Throws when the document is missing.
        /// </summary>
        public static void SaveAdjustCameraOrientation(Database db, string docId, string property, bool value)
        {
            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not save adjust camera orientation value.");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    mutableDoc.SetBoolean(property, value);
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Stores the syncOn flag. Throws when the document is missing.
        /// </summary>
        public static void SaveSyncOn(Database db, string docId, bool syncOn)
        {
            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not save sync.");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    mutableDoc.SetBoolean("syncOn", syncOn);
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Sets "singleReplication" to true and saves; the returned array is always null.
        /// </summary>
        public static byte[] SaveSingleReplication(Database db, string docId)
        {
            byte[] content = null;

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Could not save inspector signature.");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    mutableDoc.SetBoolean("singleReplication", true);
                    db.Save(mutableDoc);
                }
            }

            return content;
        }

        /// <summary>
        /// Only refreshes lastSubmittedTime to the current local time. A missing document is
        /// ignored.
        /// </summary>
        public static void SetToCompleteRetry(Database database, string docId)
        {
            using (var doc = database.GetDocument(docId))
            {
                if (doc == null)
                {
                    return;
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    mutableDoc.SetDate("lastSubmittedTime", new DateTimeOffset(DateTime.Now));
                    database.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Marks a monitor document as submitted: app version, completed true, status "In
        /// Progress", the new submitCount, a fresh GUID, the submit time and managerReceived true.
        /// After this, SetToStartReplicationForDoc leaves the document alone because of its status.
        /// A missing document is ignored.
        /// </summary>
        public static void SetToCompleteForMonitorDoc(Database database, string monitorDocId, int submitCount, string appVersion)
        {
            using (var doc = database.GetDocument(monitorDocId))
            {
                if (doc == null)
                {
                    return;
                }
                // The stored count is one more than the value passed, so 3 becomes 4; the caller's
                // variable is not changed.
                submitCount++;
                using (var mutableDoc = doc.ToMutable())
                {
                    // flags for admin
                    mutableDoc.SetString("appVersion", appVersion); // app version submited inspection
                    mutableDoc.SetBoolean("completed", true); // submit inspection
                    mutableDoc.SetString("status", "In Progress"); // submit inspection

                    // addtional flags for tagging purpose
                    mutableDoc.SetInt("submitCount", submitCount); // inspection specific submit count
                    // A new GUID is written on every call, so each submission of the same
                    // inspection carries a distinct value.
                    mutableDoc.SetString("guid", Guid.NewGuid().ToString()); // unique guid for each submission
                    mutableDoc.SetDate("lastSubmittedTime", new DateTimeOffset(DateTime.Now)); // datime inspection got submitted
                    mutableDoc.SetBoolean("managerReceived", true);

                    database.Save(mutableDoc);
                }
            }

        }

        /// <summary>
        /// Opens each file's content stream and collects a line "Files for &lt;section&gt; -
        /// &lt;question&gt;." for every entry whose blob is missing or cannot be opened, with
        /// "----" between lines. An empty result means every file was readable. Nothing is saved.
        /// </summary>
        public static string VerifyAttachment(Database db, long qqi_Id, bool useAttachmentDoc)
        {
            StringBuilder sb = new StringBuilder();

            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Document not found!");
                }


                using (var mutableDoc = doc.ToMutable())
                {
                    var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                    var mutableQuestionArray = arrayQuestions.ToMutable();

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        var arrayFile = arrayQuestions.GetDictionary(i);
                        var mutableQuestion = arrayFile.ToMutable();

                        var dictFiles = arrayFile.GetArray("files") == null ? new MutableArrayObject() : arrayFile.GetArray("files");
                        var mutableFileArray = dictFiles.ToMutable();

                        for (int k = 0; k < dictFiles.Count; k++)
                        {
                            var dictFile = dictFiles.GetDictionary(k);
                            var mutableFile = dictFile.ToMutable();

                            try
                            {
                                // GetBlob returns null for an entry without content, and reading
                                // ContentStream then throws into the catch.
                                using (Stream stream = dictFile.GetBlob("content").ContentStream)
                                {
                                    stream.Close();
                                }
                            }
                            catch
                            {
                                // A question with two unreadable files yields two lines, one per
                                // file.
                                if (sb.Length > 0)
                                    sb.AppendLine("----");

                                sb.AppendLine("Files for " + arrayFile.GetString("sectionName") + " - " + arrayFile.GetString("question") + ".");
                            }
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Splits on '|' and compares each part with selectedIndex as a string: for "1|3", index 3
        /// gives true and 2 gives false. Parts are not trimmed, and a null string throws.
        /// </summary>
        public static bool IsFailedItemAnswer(int selectedIndex, string faileItemsDelimited)
        {
            string[] FailItemsArray = faileItemsDelimited.Split('|');

            foreach (string failItem in FailItemsArray)
            {
                if (failItem == selectedIndex.ToString())
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Reopens a submitted inspection: complete false, status "In Progress" and any pending
        /// actionToConfirm cleared. A missing document is ignored.
        /// </summary>
        public static void ResetInspection(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        // reset 
                        mutableDoc.SetBoolean("complete", false);
                        mutableDoc.SetString("status", "In Progress");
                        mutableDoc.SetString("actionToConfirm", "");
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Sets managerReceived and replaces managerEmail; with the default argument the stored
        /// email becomes empty.
        /// </summary>
        public static void SetManagerReceived(Database db, long qqi_Id, string managerEmail = "")
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetBoolean("managerReceived", true);
                        mutableDoc.SetString("managerEmail", managerEmail);
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites category, name and dateScheduled. dateScheduled is stored exactly as given,
        /// without the yyyy-MM-dd normalising done in CreateInspectionFromAzureStorage and
        /// FixDateScheduled.
        /// </summary>
        public static void UpdateInspection(Database db, long qqi_Id, string inspectorCategory, string name, string dateScheduled)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("inspectorCategory", inspectorCategory);
                        mutableDoc.SetString("name", name);
                        mutableDoc.SetString("dateScheduled", dateScheduled);
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the swap target's id, key and name on this inspection only; the target document
        /// is not touched.
        /// </summary>
        public static void UpdateSwapInspection(Database db, long qqi_Id, long swapQqi_Id, long ikey, string name)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetLong("iKey", ikey);
                        mutableDoc.SetString("name", name);
                        mutableDoc.SetLong("swapQqi_Id", swapQqi_Id);
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Records a pending cancel request in actionToConfirm. SetInspectionCanceled,
        /// SetInspectionNotToCancel, SetInspectionRestored and ResetInspection clear it again.
        /// </summary>
        public static void MarkInspectionToCancel(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("actionToConfirm", "cancel");
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Records a pending delete request in actionToConfirm. A missing document is ignored.
        /// </summary>
        public static void MarkInspectionToDelete(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("actionToConfirm", "delete");
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Records a pending transfer together with its target and phone;
        /// SetInspectionNotToTransfer blanks all three again.
        /// </summary>
        public static void MarkInspectionToTransfer(Database db, long qqi_Id, string transferTo, string cellPhone)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("actionToConfirm", "transfer");
                        mutableDoc.SetString("transferTo", transferTo);
                        mutableDoc.SetString("transferToCellPhone", cellPhone);
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Completes a transfer: action cleared, status Reviewed and inspectionStatus Transfer.
        /// transferTo is kept.
        /// </summary>
        public static void SetInspectionTransferred(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("actionToConfirm", "");
                        mutableDoc.SetString("status", Constants.Reviewed);
                        mutableDoc.SetString("inspectionStatus", Constants.Transfer);
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        public static void SetInspectionNotToTransfer(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("actionToConfirm", "");
                        mutableDoc.SetString("transferTo", "");
                        mutableDoc.SetString("transferToCellPhone", "");
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Completes a cancel with status Reviewed, which also makes the inspection a candidate for
        /// CleanupDocuments once its date is old enough.
        /// </summary>
        public static void SetInspectionCanceled(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("actionToConfirm", "");
                        mutableDoc.SetString("status", Constants.Reviewed);
                        mutableDoc.SetString("inspectionStatus", Constants.Canceled);
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes a cancel or transfer: status InProgress, inspectionStatus empty and complete
        /// false.
        /// </summary>
        public static void SetInspectionRestored(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("actionToConfirm", "");
                        mutableDoc.SetString("status", Constants.InProgress);
                        mutableDoc.SetString("inspectionStatus", "");
                        mutableDoc.SetBoolean("complete", false);
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Same as SetInspectionRestored, except that complete is left as it is.
        /// </summary>
        public static void SetInspectionNotToCancel(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("actionToConfirm", "");
                        mutableDoc.SetString("status", Constants.InProgress);
                        mutableDoc.SetString("inspectionStatus", "");
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// When the status is already Reviewed nothing is saved, including complete, so Received
        /// can only follow states before Reviewed.
        /// </summary>
        public static void SetOfficeReceived(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        if (mutableDoc.GetString("status") != Constants.Reviewed) // temparary solution to avoid the case office received process occurs after office reviewed
                        {
                            mutableDoc.SetString("status", Constants.Received);
                            mutableDoc.SetBoolean("complete", true);
                            db.Save(mutableDoc);
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Saves the inspection as Reviewed and complete first, then checks its sampling group. The
        /// order matters because IsSamplingGrpCompleted reopens the members and would otherwise see
        /// this inspection's old status if it belongs to the group. When every member is Reviewed,
        /// ArchiveCompltedSamplingGrp clears showAlways on all of them.
        /// </summary>
        public static void SetOfficeReviewed(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();
            string samplingGrp = "";
            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    samplingGrp = doc.GetString("samplingGrp");

                    using (var mutableDoc = doc.ToMutable())
                    {
                        mutableDoc.SetString("status", Constants.Reviewed);
                        mutableDoc.SetBoolean("complete", true);
                        db.Save(mutableDoc);
                    }
                }
            }

            // Inspections without a sampling group, or missing locally, skip the group check
            // entirely.
            if (!string.IsNullOrEmpty(samplingGrp))
            {
                if (IsSamplingGrpCompleted(db, samplingGrp))
                    ArchiveCompltedSamplingGrp(db, samplingGrp);
            }
        }

        /// <summary>
        /// Treats samplingGrp as a "|"-separated list of qqi_Ids and opens each with DocPrefix.
        /// Missing documents are skipped, and the first member that is not Reviewed returns false.
        /// For "11|12" with 12 still in progress, the result is false.
        /// </summary>
        private static bool IsSamplingGrpCompleted(Database db, string samplingGrp)
        {
            bool result = true;

            var array = samplingGrp.Split("|", StringSplitOptions.None);

            foreach (var item in array)
            {
                using (var doc = db.GetDocument(Constants.DocPrefix + item))
                {
                    if (doc != null)
                    {
                        var status = doc.GetString("status");

                        if (status != Constants.Reviewed)
                        {
                            result = false;
                            break;
                        }

                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Sets showAlways false on every member that exists locally.
        /// </summary>
        private static void ArchiveCompltedSamplingGrp(Database db, string samplingGrp)
        {
            var array = samplingGrp.Split("|", StringSplitOptions.None);

            foreach (var item in array)
            {
                using (var doc = db.GetDocument(Constants.DocPrefix + item))
                {
                    if (doc != null)
                    {
                        using (var mutableDoc = doc.ToMutable())
                        {
                            mutableDoc.SetBoolean("showAlways", false);
                            db.Save(mutableDoc);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Sets one top-level property from a JSON command and saves. The code reads the keys
        /// "type", "property" and "value". Supported types are string, double, dateTime, boolean,
        /// int and long; any other type saves the document unchanged. A missing document is
        /// ignored.
        /// </summary>
        public static void UpdateProperty(Database db, long qqi_Id, Newtonsoft.Json.Linq.JObject data)
        {
            // data = {"type":"string, dateTime, double", "propertyName":"", "value":"string of json value"}

            string docId = Constants.DocPrefix + qqi_Id.ToString();
            // A missing "property" key gives a null name, which makes the setters below throw.
            string prop = (string)data["property"];

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        switch ((string)data["type"])
                        {
                            case "string":
                                mutableDoc.SetString(prop, (string)data["value"]);
                                break;
                            case "double":
                                mutableDoc.SetDouble(prop, (double)data["value"]);
                                break;
                            case "dateTime":
                                // DateTime.Parse uses the current culture, and the DateTimeOffset
                                // takes the local offset for an unspecified or local time. The
                                // explicit casts above throw when the token does not fit the type.
                                var dt = new DateTimeOffset(DateTime.Parse((string)data["value"]));
                                mutableDoc.SetDate(prop, dt);
                                break;
                            case "boolean":
                                mutableDoc.SetBoolean(prop, (bool)data["value"]);
                                break;
                            case "int":
                                mutableDoc.SetInt(prop, (int)data["value"]);
                                break;
                            case "long":
                                mutableDoc.SetLong(prop, (long)data["value"]);
                                break;
                        }

                        db.Save(mutableDoc);
                    }
                }
            }


        }

        /// <summary>
        /// Handles the command like UpdateProperty, applied to the first question whose qqii_Id
        /// equals data["qqii_Id"]. The document is saved only when such a question exists.
        /// </summary>
        public static void UpdateQuestionProperty(Database db, long qqi_Id, Newtonsoft.Json.Linq.JObject data)
        {
            // data = {"type":"string, dateTime, double", "qqii_Id":"", "propertyName":"", "value":"string of json value"}
            string docId = Constants.DocPrefix + qqi_Id.ToString();
            long qqii_Id = (long)data["qqii_Id"];
            string prop = (string)data["property"];

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                        var mutableQuestionArray = arrayQuestions.ToMutable();

                        for (int i = 0; i < arrayQuestions.Count; i++)
                        {
                            if (arrayQuestions[i]["qqii_Id"].Long == qqii_Id)
                            {
                                var dictQuestion = arrayQuestions.GetDictionary(i);
                                var mutableQuestion = dictQuestion.ToMutable();

                                switch ((string)data["type"])
                                {
                                    case "string":
                                        mutableQuestion.SetString(prop, (string)data["value"]);
                                        break;
                                    case "double":
                                        mutableQuestion.SetDouble(prop, (double)data["value"]);
                                        break;
                                    case "dateTime":
                                        var dt = new DateTimeOffset(DateTime.Parse((string)data["value"]));
                                        mutableQuestion.SetDate(prop, dt);
                                        break;
                                    case "boolean":
                                        mutableQuestion.SetBoolean(prop, (bool)data["value"]);
                                        break;
                                    case "int":
                                        mutableQuestion.SetInt(prop, (int)data["value"]);
                                        break;
                                    case "long":
                                        mutableQuestion.SetLong(prop, (long)data["value"]);
                                        break;
                                }

                                mutableQuestionArray.SetDictionary(i, mutableQuestion);
                                mutableDoc.SetArray("questions", mutableQuestionArray);
                                db.Save(mutableDoc);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the image for each BITMAP control of every Tension-Grid question from
        /// ImgQqii&lt;qqii_Id&gt;_&lt;index&gt;.jpg in the inspection folder without suffix, and
        /// stores it as the control's "bitmap" blob. This reverses the upload in
        /// SaveJsonToAzureStorage. Each download blocks on .Result. A missing document is ignored.
        /// </summary>
        public static void GetTensionGridFiles(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                        var mutableQuestionArray = arrayQuestions.ToMutable();

                        for (int i = 0; i < arrayQuestions.Count; i++)
                        {
                            var dictQuestion = arrayQuestions.GetDictionary(i);
                            var mutableQuestion = dictQuestion.ToMutable();

                            if (mutableQuestion.GetString("answerControl") == "Tension-Grid")
                            {
                                var arrayCtrls = dictQuestion.GetArray("answer") == null ? new MutableArrayObject() : dictQuestion.GetArray("answer");
                                var mutableCtrlArray = arrayCtrls.ToMutable();

                                for (int k = 0; k < arrayCtrls.Count; k++)
                                {
                                    var dictCtrl = arrayCtrls.GetDictionary(k);
                                    var mutableCtrl = dictCtrl.ToMutable();

                                    // Compares the raw ctrlType string, while
                                    // SaveJsonToAzureStorage parses it into CanvasControlType;
                                    // both select "BITMAP".
                                    if (dictCtrl.GetString("ctrlType") == "BITMAP")
                                    {
                                        var filename = Constants.DocPrefix + qqi_Id.ToString() + "/ImgQqii" + dictQuestion.GetLong("qqii_Id") + "_" + dictCtrl.GetInt("index") + "." + "jpg";

                                        var content = AzureStorage.GetFileAsync(
                                                Constants.AzureQueueConnectionStringV2,
                                                Constants.AzureInspectionContainer,
                                                filename).Result;

                                        // A missing blob leaves the control as it was, without a
                                        // bitmap.
                                        if (content != null)
                                        {
                                            var blob = new Blob("mine", content);
                                            mutableCtrl.SetBlob("bitmap", blob);
                                        }


                                        mutableCtrlArray.SetDictionary(k, mutableCtrl);
                                    }

                                }
                                mutableQuestion.SetArray("answer", mutableCtrlArray);
                                mutableQuestionArray.SetDictionary(i, mutableQuestion);
                            }
                        }

                        // The document is saved even when it has no tension-grid question.
                        mutableDoc.SetArray("questions", mutableQuestionArray);
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Parses targetNAQuestions as "|"-separated qq_Ids, such as "12|40", and marks each
        /// matching question N/A, with naSetBySys recording that the system set it. With isNA false
        /// no flag changes, but the document is still saved.
        /// </summary>
        public static void SetTargetNAQuestions(Database db, long qqi_Id, bool isNA, string targetNAQuestions)
        {
            if (string.IsNullOrEmpty(targetNAQuestions))
                return;

            // A non-numeric id throws FormatException here, before the document is opened.
            var set = targetNAQuestions.Split('|').Select(long.Parse).ToList();

            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                        var mutableQuestionArray = arrayQuestions.ToMutable();

                        for (int i = 0; i < arrayQuestions.Count; i++)
                        {
                            var dictQuestion = arrayQuestions.GetDictionary(i);
                            var mutableQuestion = dictQuestion.ToMutable();

                            if (set.Contains(mutableQuestion.GetLong("qq_Id")))
                            {
                                // Only setting N/A is supported; nothing here clears na or
                                // naSetBySys.
                                if (isNA)
                                {
                                    mutableQuestion.SetBoolean("na", isNA);
                                    mutableQuestion.SetBoolean("naSetBySys", isNA);
                                }

                                mutableQuestionArray.SetDictionary(i, mutableQuestion);
                            }
                        }

                        mutableDoc.SetArray("questions", mutableQuestionArray);
                        db.Save(mutableDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Purges the inspection, its monitor document and its error document, each only when
        /// present. Purging removes a document locally without leaving a deletion to replicate.
        /// </summary>
        public static void DeleteDocument(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                    db.Purge(docId);
            }

            // The monitor id is derived by prefix swap, and the error id is built fresh from
            // ErrorDocPrefix.
            docId = docId.Replace(Constants.DocPrefix, Constants.MonitorDocPrefix);
            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                    db.Purge(docId);
            }

            docId = Constants.ErrorDocPrefix + qqi_Id.ToString();
            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                    db.Purge(docId);
            }
        }

        /// <summary>
        /// Purges Reviewed inspections scheduled before a cutoff date whose whole sampling group is
        /// Reviewed, then compacts the database. The cutoff is today minus DaysToKeepDoc.
        /// </summary>
        public static void CleanupDocuments(Database db)
        {
            // delete reviewed docs older than N days
            DateTime d1 = System.DateTime.Today.AddDays(-Constants.DaysToKeepDoc);

            // A cutoff on Monday moves back two days and one on Sunday moves back one, so both
            // become Saturday. With DaysToKeepDoc 3 on a Thursday, the cutoff Monday becomes
            // Saturday.
            if (d1.DayOfWeek == DayOfWeek.Monday)
            {
                d1 = d1.AddDays(-2);
            }
            else if (d1.DayOfWeek == DayOfWeek.Sunday)
            {
                d1 = d1.AddDays(-1);
            }

            using (var query = QueryBuilder.Select(Constants.DocIdResult, Constants.StatusResult, Constants.Qqi_IdResult, Constants.DateScheduledResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.StatusProperty.EqualTo(Expression.String("Reviewed")))))
            {
                var resultSet = query.Execute();

                foreach (var result in resultSet)
                {
                    // DateTime.Parse throws for a missing or unreadable dateScheduled, and that
                    // stops the whole cleanup.
                    DateTime d2 = DateTime.Parse(result.GetString("dateScheduled"));

                    if (d2 < d1)
                    {
                        var docId = result.GetString("id");

                        using (var doc = db.GetDocument(docId))
                        {
                            // A group member that is not yet Reviewed keeps this document, even
                            // when it is old.
                            if (doc != null && AllSampleInspectionsCompleted(db, doc))
                            {
                                db.Purge(docId);
                            }
                        }


                    }
                }
            }

            // Compacts even when nothing was purged.
            db.Compact();
        }

        /// <summary>
        /// Returns true unless some member of the document's "|"-separated samplingGrp exists
        /// locally with a status other than Reviewed. Missing members are skipped. A document
        /// without samplingGrp yields one empty item, looked up as DocPrefix alone.
        /// </summary>
        public static bool AllSampleInspectionsCompleted(Database db, Document doc)
        {
            string samplingGrp = doc.Contains("samplingGrp") ? doc.GetString("samplingGrp") : "";

            var array = samplingGrp.Split("|", StringSplitOptions.None);
            bool result = true;
            foreach (var item in array)
            {
                using (var sampleDoc = db.GetDocument(Constants.DocPrefix + item))
                {
                    if (sampleDoc == null)
                        continue;

                    var status = sampleDoc.GetString("status");

                    if (status != Constants.Reviewed)
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the comma-joined qqi_Ids of non-Reviewed inspections scheduled before today or
        /// with status "Received", such as "101,205", or an empty string when none qualify. Each
        /// visited document id is also written to the console.
        /// </summary>
        public static string GetOpenDocuments(Database db)
        {

            List<long> qqi_ids = new List<long>();
            DateTime d1 = DateTime.Today;
            using (var query = QueryBuilder.Select(Constants.DocIdResult, Constants.StatusResult, Constants.Qqi_IdResult, Constants.DateScheduledResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.StatusProperty.NotEqualTo(Expression.String("Reviewed")))))
            {
                var resultSet = query.Execute();

                foreach (var result in resultSet)
                {
                    DateTime d2 = DateTime.Parse(result.GetString("dateScheduled"));

                    // Today's and future inspections are included only when their status is
                    // "Received".
                    if (d2 < d1 || result.GetString("status") == "Received")
                    {
                        qqi_ids.Add(result.GetLong("qqi_Id"));
                    }

                    Console.WriteLine(result.GetString("id"));
                }
            }

            return string.Join(',', qqi_ids.ToArray());
        }

        public static string GetAllDocuments(Database db)
        {

            List<long> qqi_ids = new List<long>();
            using (var query = QueryBuilder.Select(Constants.DocIdResult, Constants.StatusResult, Constants.Qqi_IdResult, Constants.DateScheduledResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))))
            {
                var resultSet = query.Execute();

                foreach (var result in resultSet)
                {
                }
            }

            return string.Join(',', qqi_ids.ToArray());
        }

        /// <summary>
        /// For the question with the given qqii_Id, fetches its first file from the inspection
        /// folder through AzureStorage.GetFileAsyncFirstVersion, stores the bytes as that file's
        /// content, saves and returns them. Returns null without saving when the question has no
        /// files or nothing comes back. A missing document throws.
        /// </summary>
        public static byte[] GetOriginalForm(Database db, long qqi_Id, long qqii_Id)
        {
            byte[] data = null;
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Document not found!");
                }


                using (var mutableDoc = doc.ToMutable())
                {
                    var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                    var mutableQuestionArray = arrayQuestions.ToMutable();

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        var dictQuestion = arrayQuestions[i].Dictionary;
                        var mutableQuestion = dictQuestion.ToMutable();

                        if (dictQuestion["qqii_Id"].Long == qqii_Id)
                        {
                            var arrayFiles = arrayQuestions[i]["files"].Array;
                            var mutableFiles = arrayFiles.ToMutable();

                            // A question with an empty files array ends the search with null.
                            if (arrayFiles.Count <= 0)
                                break;

                            var dictFile = arrayFiles[0].Dictionary;
                            var mutableFile = dictFile.ToMutable();

                            string filename = Constants.DocPrefix + qqi_Id.ToString() + "/" + dictFile["id"].String + "." + dictFile["fileExtension"].String;

                            // Blocks on .Result; the blob name is the same id.extension used when
                            // SaveJsonToAzureStorage uploads the file.
                            data = AzureStorage.GetFileAsyncFirstVersion(
                                            Constants.AzureQueueConnectionStringV2,
                                            Constants.AzureInspectionContainer,
                                            filename).Result;

                            if (data == null)
                                break;

                            mutableFile.SetBlob("content", new Blob("mine", data));

                            mutableFiles.SetValue(0, mutableFile);
                            mutableQuestion.SetArray("files", mutableFiles);
                            mutableQuestionArray.SetValue(i, mutableQuestion);

                            mutableDoc.SetArray("questions", mutableQuestionArray);

                            db.Save(mutableDoc);

                            break;
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Appends to the stored inspection each question in the questionnaire JSON whose
        /// addedLater is true and whose qqii_Id is not yet present, building each through
        /// CreateQuestion, which downloads its files. Every exception is swallowed. Because the
        /// save comes last, one failure leaves the document unchanged.
        /// </summary>
        public static void AddNewQuestions(Database db, long qqi_Id, string questionnaire)
        {
            // try to copy any question that is not existed in the Inspection Json

            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Document not found!");
                }

                try
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        // The questionnaire text must be a JSON object with a "questions" array;
                        // anything else throws into the silent catch.
                        Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(questionnaire);
                        var arrayFromJson = JsonConvert.DeserializeObject<object[]>(dict["questions"].ToString());

                        var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                        var mutableQuestionArray = arrayQuestions.ToMutable();

                        for (int i = 0; i < arrayFromJson.Length; i++)
                        {
                            var mutableQuestion = new MutableDictionaryObject();
                            Dictionary<string, object> dictQuestion = JObject.FromObject(arrayFromJson[i]).ToObject<Dictionary<string, object>>();
                            // A question without an "addedLater" key throws KeyNotFoundException
                            // here. Questions added earlier in this loop are already in
                            // mutableQuestionArray, so a qqii_Id repeated in the JSON is added
                            // only once.
                            if (bool.Parse(dictQuestion["addedLater"].ToString()) && !QuestionExists(mutableQuestionArray, long.Parse(dictQuestion["qqii_Id"].ToString())))
                            {

                                CreateQuestion(qqi_Id, dictQuestion, mutableQuestion);
                                mutableQuestionArray.AddDictionary(mutableQuestion);
                            }
                        }

                        mutableDoc.SetArray("questions", mutableQuestionArray);
                        db.Save(mutableDoc);
                    }
                }
                catch (Exception e)
                {
                }
            }


        }

        /// <summary>
        /// Linear search over the question entries by qqii_Id.
        /// </summary>
        public static bool QuestionExists(MutableArrayObject questions, long qqii_Id)
        {
            for (int i = 0; i < questions.Count; i++)
            {
                if (questions[i]["qqii_Id"].Long == qqii_Id)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds an inspection document from DocPrefix+qqi_Id/DocPrefix+qqi_Id.json in Azure
        /// storage, the name SaveJsonToAzureStorage writes with an empty suffix. A missing blob
        /// throws. Returns true after saving.
        /// </summary>
        public static bool CreateInspectionFromAzureStorage(Database db, long qqi_Id, bool isManager)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();
            string filename = Constants.DocPrefix + qqi_Id.ToString() + "/" + Constants.DocPrefix + qqi_Id.ToString() + ".json";

            // A non-manager gets false, without any download, when the document already exists
            // locally; a manager always rebuilds.
            if (isManager == false)
            {
                using (var doc = db.GetDocument(docId))
                {
                    if (doc != null)
                    {
                        if (isManager == false)
                            return false;
                    }
                }
            }

            var content = AzureStorage.GetFileAsync(
               Constants.AzureQueueConnectionStringV2,
               Constants.AzureInspectionContainer,
               filename).Result;

            if (content == null)
            {
                throw new Exception("Inspection (" + qqi_Id.ToString() + ") was not found in Azure Storage.");
            }

            // The content is decoded as UTF-8 into a top-level dictionary; nested values arrive as
            // Json.NET tokens.
            Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(System.Text.Encoding.UTF8.GetString(content, 0, content.Length));

            using (var mutableDoc = new MutableDocument(docId))
            {
                foreach (var kvp in dict)
                {
                    try
                    {
                        // dateScheduled is normalised to yyyy-MM-dd. The other date-like keys keep
                        // their JSON text as strings.
                        switch (kvp.Key)
                        {
                            case "dateScheduled":
                                var dateScheduled = DateTime.Parse(kvp.Value.ToString());
                                mutableDoc.SetString("dateScheduled", dateScheduled.ToString("yyyy-MM-dd"));
                                break;
                            case "inspectionEnded":
                                mutableDoc.SetString("inspectionEnded", kvp.Value.ToString());
                                break;
                            case "inspectionStarted":
                                mutableDoc.SetString("inspectionStarted", kvp.Value.ToString());
                                break;
                            // The JSON value is ignored. The signature is downloaded from
                            // Signature.jpg and stored only when the blob exists.
                            case "inspectorSignature":
                                var attachment = Constants.DocPrefix + qqi_Id.ToString() + "/" + "Signature.jpg";
                                var sigContent = AzureStorage.GetFileAsync(
                                    Constants.AzureQueueConnectionStringV2,
                                    Constants.AzureInspectionContainer,
                                    attachment).Result;

                                if (sigContent != null)
                                {
                                    var blob = new Blob("mine", sigContent);
                                    mutableDoc.SetBlob("inspectorSignature", blob);
                                }
                                break;
                            case "lastSubmittedTime":
                                mutableDoc.SetString("lastSubmittedTime", kvp.Value.ToString());
                                break;
                            // Each question goes through CreateQuestion, which downloads its
                            // files. One bad question aborts the whole rebuild before anything is
                            // saved.
                            case "questions":
                                object[] array = JsonConvert.DeserializeObject<object[]>(kvp.Value.ToString());

                                var arrayQuestions = new MutableArrayObject();
                                for (int i = 0; i < array.Length; i++)
                                {
                                    try
                                    {
                                        var mutableQuestion = new MutableDictionaryObject();
                                        Dictionary<string, object> dictQuestion = JObject.FromObject(array[i]).ToObject<Dictionary<string, object>>();
                                        CreateQuestion(qqi_Id, dictQuestion, mutableQuestion);

                                        arrayQuestions.AddDictionary(mutableQuestion);
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }
                                }

                                mutableDoc.SetArray("questions", arrayQuestions);
                                break;
                            // Remaining keys are stored as Json.NET deserialized them.
                            default:
                                mutableDoc.SetValue(kvp.Key, kvp.Value);
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                db.Save(mutableDoc);

                // Runs after the save because it reopens the stored document to attach the
                // tension-grid bitmaps.
                GetTensionGridFiles(db, qqi_Id);
            }

            return true;

        }

        /// <summary>
        /// Copies one question dictionary from JSON into mutableQuestion. "files" entries are
        /// rebuilt field by field, each with its content downloaded from the inspection folder as
        /// id.extension. "timestamp" is kept as text, "commentText" has its ASCII markers turned
        /// back into symbols, and every other key is set as given. An empty files array is skipped,
        /// leaving the question without a "files" key.
        /// </summary>
        public static void CreateQuestion(long qqi_Id, Dictionary<string, object> dictQuestion, MutableDictionaryObject mutableQuestion)
        {
            foreach (var dictItem in dictQuestion)
            {
                if (dictItem.Key == "files")
                {
                    var arrayFiles = (JArray)dictItem.Value;

                    if (arrayFiles.Count == 0)
                        continue;

                    var arrayImage = new MutableArrayObject();
                    foreach (JObject objFile in arrayFiles)
                    {
                        try
                        {

                            var mutableImage = new MutableDictionaryObject();
                            mutableImage.SetString("fileExtension", (string)objFile["fileExtension"]);
                            mutableImage.SetString("filePathId", (string)objFile["filePathId"]);
                            mutableImage.SetString("filename", (string)objFile["filename"]);
                            // The explicit casts throw when a key such as geoLocX, isTakenPhoto or
                            // sourceCloneQqi is missing or null, and the rethrow below aborts the
                            // caller's rebuild.
                            mutableImage.SetDouble("geoLocX", (double)objFile["geoLocX"]);
                            mutableImage.SetDouble("geoLocY", (double)objFile["geoLocY"]);
                            mutableImage.SetString("id", (string)objFile["id"]);
                            mutableImage.SetBoolean("isTakenPhoto", (bool)objFile["isTakenPhoto"]);
                            mutableImage.SetString("preloadImagePath", (string)objFile["preloadImagePath"]);
                            mutableImage.SetLong("sourceCloneQqi", (long)objFile["sourceCloneQqi"]);
                            mutableImage.SetString("tag", (string)objFile["tag"]);
                            mutableImage.SetString("timestamp", (string)objFile["timestamp"]);
                            mutableImage.SetString("updatedId", (string)objFile["updatedId"]);
                            // Only "deleted" is optional; the other fields must be present.
                            if (objFile["deleted"] != null)
                                mutableImage.SetBoolean("deleted", (bool)objFile["deleted"]);


                            var fileName = Constants.DocPrefix + qqi_Id.ToString() + "/" + (string)objFile["id"] + "." + (string)objFile["fileExtension"];

                            var content = AzureStorage.GetFileAsync(
                                Constants.AzureQueueConnectionStringV2,
                                Constants.AzureInspectionContainer,
                                fileName).Result;

                            // A file whose blob is missing is still listed, without content.
                            if (content != null)
                            {
                                var blob = new Blob("mine", content);
                                mutableImage.SetBlob("content", blob);
                            }

                            arrayImage.AddDictionary(mutableImage);
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                    }

                    mutableQuestion.SetArray("files", arrayImage);
                }
                else if (dictItem.Key == "timestamp")
                {
                    // Stored as text, not as a date, so readers get the string from the JSON.
                    mutableQuestion.SetString("timestamp", dictItem.Value.ToString());
                }
                else if (dictItem.Key == "commentText")
                {
                    // Reverses the marker conversion SaveJsonToAzureStorage applied before upload.
                    string s = ConvertToSymbolCharacters((string)dictItem.Value);
                    mutableQuestion.SetString(dictItem.Key, s);
                }
                else
                {
                    mutableQuestion.SetValue(dictItem.Key, dictItem.Value);
                }
            }
        }

        /// <summary>
        /// Sends msg to the queue named by GetQueueName(queueName), UTF-8 encoded and then base64,
        /// so the receiver must decode base64 before reading the text.
        /// </summary>
        public static void SendMessageToQueue(string queueName, string msg)
        {
            // Get a reference to a queue
            QueueClient queueClient = new QueueClient(Constants.AzureQueueConnectionStringV2, Helpers.GetQueueName(queueName));

            // Encode the message  before using in ADF
            byte[] msgbytes = System.Text.Encoding.UTF8.GetBytes(msg);
            // The client is created for each call; nothing is cached between messages.
            queueClient.SendMessage(Convert.ToBase64String(msgbytes));

        }

        /// <summary>
        /// Polls Dropbox until the download returns a non-empty array, sleeping one second after
        /// each miss. i runs from 0 to 5, so there are at most six downloads and about six seconds
        /// of waiting. On timeout it returns whatever the last download gave, null or empty.
        /// </summary>
        public static byte[] GetFileContent(DropboxRepository dropboxRepo, string dropboxPath, string filename)
        {
            int retryTimeInSeconds = 5;

            int i = 0;
            byte[] file_content = null;

            var p = dropboxPath + "/" + filename;

            while (true)
            {
                file_content = dropboxRepo.DownloadFile(p);
                if (file_content != null && file_content.Length != 0)
                    break;

                Thread.Sleep(1000);

                // The check comes after the sleep, so even the last failed attempt waits one
                // second before returning.
                if (i >= retryTimeInSeconds)
                    break;

                i++;
            }

            return file_content;
        }

        /// <summary>
        /// Lowercases, then drops every character outside a-z and 0-9: "Field_Team-01" becomes
        /// "fieldteam01".
        /// </summary>
        public static string GetQueueName(string username)
        {
            return Regex.Replace(username.ToLower(), @"[^0-9a-z]+", "");
        }

        /// <summary>
        /// Works like SaveToJson, except that no file or signature is uploaded for the inspection
        /// itself: only its JSON, stripped of blobs. With useAttachmentDoc, SaveAttachmentToJson
        /// still uploads the attachment document's files and signature.
        /// </summary>
        public static void SaveToJsonWithoutPhotos(Database db, string dropboxPath, long qqi_Id, bool useAttachmentDoc)
        {
            var dropboxRepo = new DropboxRepository();
            string docId = Constants.DocPrefix + qqi_Id.ToString();
            string submittedDropboxPath = dropboxPath + "/" + docId;

            if (!dropboxRepo.FolderExists(submittedDropboxPath))
                dropboxRepo.CreateFolder(submittedDropboxPath);

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Document not found!");
                }


                using (var mutableDoc = doc.ToMutable())
                {
                    var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                    var mutableQuestionArray = arrayQuestions.ToMutable();

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        var arrayFile = arrayQuestions.GetDictionary(i);
                        var mutableQuestion = arrayFile.ToMutable();

                        var dictFiles = arrayFile.GetArray("files") == null ? new MutableArrayObject() : arrayFile.GetArray("files");
                        var mutableFileArray = dictFiles.ToMutable();

                        for (int k = 0; k < dictFiles.Count; k++)
                        {
                            var dictFile = dictFiles.GetDictionary(k);
                            var mutableFile = dictFile.ToMutable();

                            mutableFile.Remove("content");
                            mutableFileArray.SetDictionary(k, mutableFile);
                        }

                        mutableQuestion.SetArray("files", mutableFileArray);
                        mutableQuestionArray.SetDictionary(i, mutableQuestion);
                    }

                    mutableDoc.Remove("inspectorSignature");
                    mutableDoc.SetArray("questions", mutableQuestionArray);

                    string serializedJson = JsonConvert.SerializeObject(mutableDoc);

                    using (var ms = new MemoryStream(Encoding.ASCII.GetBytes(serializedJson)))
                    {
                        dropboxRepo.AddFile(submittedDropboxPath, docId + ".json", ms);
                    }
                }
            }


            if (useAttachmentDoc)
                SaveAttachmentToJson(db, docId.Replace(Constants.DocPrefix, Constants.AttachmentDocPrefix), dropboxPath, dropboxRepo, submittedDropboxPath);

            dropboxRepo.Dispose();
        }

        /// <summary>
        /// Returns "ALL" followed by the document's sectionCategories in stored order. A missing
        /// document or array gives just "ALL".
        /// </summary>
        public static List<string> GetSectionCategories(Database database, string docId)
        {

            var categories = new List<string>();
            categories.Add("ALL");
            using (var doc = database.GetDocument(docId))
            {
                if (doc != null)
                {

                    var arraySectionCategories = doc.GetArray("sectionCategories") == null ? new MutableArrayObject() : doc.GetArray("sectionCategories");
                    foreach (var item in arraySectionCategories)
                    {
                        categories.Add((string)item);
                    }

                }
            }

            return categories;
        }

        /// <summary>
        /// Replaces a master-data document with docId.json from Azure storage. The properties
        /// inspectors, managers, statusCanceledList and statusList become arrays of dictionaries
        /// through CreateArrayProperty; other keys are set as deserialized.
        /// </summary>
        public static void UpdateMasterDataFromAzureStorage(Database db, string docId)
        {
            string filename = docId + ".json";

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    // The local copy is purged before the download, so a missing blob throws with
                    // no local document left.
                    db.Purge(docId);
                }
            }

            var content = AzureStorage.GetFileAsync(
               Constants.AzureQueueConnectionStringV2,
               Constants.AzureInspectionContainer,
               filename).Result;

            if (content == null)
            {
                throw new Exception("Inspection (" + docId + ") was not found in Azure Storage.");
            }

            Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(System.Text.Encoding.UTF8.GetString(content, 0, content.Length));


            using (var mutableDoc = new MutableDocument(docId))
            {
                foreach (var kvp in dict)
                {
                    try
                    {
                        switch (kvp.Key)
                        {
                            case "inspectors":
                                CreateArrayProperty(mutableDoc, "inspectors", kvp.Value.ToString());
                                break;
                            case "managers":
                                CreateArrayProperty(mutableDoc, "managers", kvp.Value.ToString());
                                break;
                            case "statusCanceledList":
                                CreateArrayProperty(mutableDoc, "statusCanceledList", kvp.Value.ToString());
                                break;
                            case "statusList":
                                CreateArrayProperty(mutableDoc, "statusList", kvp.Value.ToString());
                                break;
                            default:
                                mutableDoc.SetValue(kvp.Key, kvp.Value);
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                db.Save(mutableDoc);
            }


        }

        /// <summary>
        /// Turns a JSON array of objects into a MutableArrayObject of dictionaries, one level deep;
        /// nested values are set as Json.NET produced them. An element that is not an object makes
        /// JObject.FromObject throw.
        /// </summary>
        private static void CreateArrayProperty(MutableDocument mutableDoc, string property, string jsonData)
        {
            object[] array = JsonConvert.DeserializeObject<object[]>(jsonData);

            var mutableArray = new MutableArrayObject();
            for (int i = 0; i < array.Length; i++)
            {
                var mutableDict = new MutableDictionaryObject();
                Dictionary<string, object> dict = JObject.FromObject(array[i]).ToObject<Dictionary<string, object>>();
                foreach (var kvp in dict)
                {
                    mutableDict.SetValue(kvp.Key, kvp.Value);

                }

                mutableArray.AddDictionary(mutableDict);
            }

            mutableDoc.SetArray(property, mutableArray);
        }

        /// <summary>
        /// Returns true when UserContext.Instance.Username equals the "email" of any entry in
        /// "managers" or, failing that, "hudManagers". The comparison is exact and case-sensitive.
        /// </summary>
        public static bool IsUserManger(Database db, string docId)
        {
            bool isUserManager = false;

            using (var doc = db.GetDocument(docId))
            {
                var managers = doc.GetArray("managers");
                var hudManagers = doc.GetArray("hudManagers");

                for (int i = 0; i < managers.Count; i++)
                {
                    if (managers[i]["email"].String == UserContext.Instance.Username)
                    {
                        isUserManager = true;
                        break;
                    }
                }

                if (!isUserManager)
                {
                    for (int i = 0; i < hudManagers.Count; i++)
                    {
                        if (hudManagers[i]["email"].String == UserContext.Instance.Username)
                        {
                            isUserManager = true;
                            break;
                        }
                    }
                }


            }

            return isUserManager;
        }

        /// <summary>
        /// Stroke paint with round caps and joins. The width defaults to 6, which
        /// CreateCanvasDrawPath uses.
        /// </summary>
        public static SKPaint GetPaint(SKColor color, float stokeWidth = 6)
        {
            return new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color,
                StrokeWidth = stokeWidth,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };
        }

        /// <summary>
        /// Default-style paint for drawing text at fontSize.
        /// </summary>
        public static SKPaint GetTextPaint(SKColor color, float fontSize)
        {
            return new SKPaint
            {
                Color = color,
                TextSize = fontSize
            };
        }

        /// <summary>
        /// Scales a point from view units to canvas pixels on each axis. With CanvasSize.Width
        /// 1080, Width 360 and X 100, the pixel X is 300.
        /// </summary>
        public static SKPoint ConvertToPixel(SKCanvasView canvasView, Point pt)
        {
            return new SKPoint((float)(canvasView.CanvasSize.Width * pt.X / canvasView.Width),
                               (float)(canvasView.CanvasSize.Height * pt.Y / canvasView.Height));
        }

        /// <summary>
        /// Decodes the stream into an SKBitmap and adds a TouchManipulationBitmap with the given
        /// index and rectangle. Data that cannot be decoded adds nothing. The stream stays with the
        /// caller.
        /// </summary>
        public static void CreateCanvasBitmap(List<TouchManipulationObject> ctrls, int index, Stream stream, SKRect rect)
        {
            SKBitmap bitmap = SKBitmap.Decode(stream);

            if (bitmap == null)
                return;

            var bitmapCtrl = new TouchManipulationBitmap(bitmap, index, rect);
            ctrls.Add(bitmapCtrl);
        }

        /// <summary>
        /// Adds a PATH control drawn with a 6-pixel stroke in the given colour; text, position and
        /// font size are zeroed.
        /// </summary>
        public static void CreateCanvasDrawPath(List<CanvasControlInfo> ctrls, int index, SKPath path, SKColor color)
        {
            var controlInfo = new CanvasControlInfo();
            controlInfo.CtrlType = CanvasControlType.PATH;
            controlInfo.Index = index;
            controlInfo.Control = path;
            controlInfo.Text = "";
            controlInfo.X = 0;
            controlInfo.Y = 0;
            controlInfo.FontSize = 0;
            controlInfo.Paint = GetPaint(color);
            ctrls.Add(controlInfo);
        }

        /// <summary>
        /// Adds a RECTANGLE control holding rect, with empty text, zero font size and no paint.
        /// </summary>
        public static void CreateCanvasRectangle(List<CanvasControlInfo> ctrls, int index, SKRect rect, float x, float y)
        {
            var controlInfo = new CanvasControlInfo();
            controlInfo.CtrlType = CanvasControlType.RECTANGLE;
            controlInfo.Index = index;
            controlInfo.Control = rect;
            controlInfo.X = x;
            controlInfo.Y = y;
            controlInfo.Text = "";
            controlInfo.X = 0;
            controlInfo.Y = 0;
            controlInfo.FontSize = 0;
            ctrls.Add(controlInfo);
        }

        /// <summary>
        /// Queues a submit request on TaskRunnerInspectionQueue with the task runner id, qqi_Id,
        /// submitter and queue names, written as a single-quoted JSON-like string. Values are
        /// concatenated as they are, without escaping.
        /// </summary>
        public static void SendSubmitMessage(SubmitModel Model)
        {
            var projectItem = Model.UserSession.ProjectItem;
            // With no manager queue the current user's queue is used; otherwise the project's
            // InspectorQueue.
            string inspectorQueue = projectItem.ManagerQueue == "" ? UserContext.Instance.QueueName : projectItem.InspectorQueue;

            string msg = "{ 'action' : 'submit', 'parameters' : { 'taskRunnerId' : " + projectItem.TaskRunnerId +
                         ", 'qqi_Id' : " + projectItem.Qqi_Id +
                         ", 'submitter' : '" + UserContext.Instance.Username +
                         "' , 'manager' : '" + projectItem.ManagerQueue +
                         "', 'inspector' : '" + inspectorQueue + "' } }";

            SendMessageToQueue(Constants.TaskRunnerInspectionQueue, msg);
        }

        /// <summary>
        /// Replaces ’ and ‘ with "*|*", ” and “ with "*||*", and ° with "*|||*", so 5’ 3” becomes
        /// 5*|* 3*||*. Null or empty input comes back unchanged.
        /// </summary>
        public static string ConvertFromSymbolCharacters(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            string result = str.Replace("’", "*|*").Replace("”", "*||*").Replace("°", "*|||*");
            result = result.Replace("‘", "*|*").Replace("“", "*||*").Replace("°", "*|||*");

            return result;
        }

        /// <summary>
        /// Reverses ConvertFromSymbolCharacters, but both quote forms come back as the closing ’
        /// and ”. The shortest marker goes first, and neither "*||*" nor "*|||*" contains "*|*", so
        /// the longer markers survive that step.
        /// </summary>
        public static string ConvertToSymbolCharacters(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            return str.Replace("*|*", "’").Replace("*||*", "”").Replace("*|||*", "°");
        }

        /// <summary>
        /// Builds a warning line for each question whose answer equals its non-empty warningValue,
        /// each preceded by an empty line: "&lt;question&gt; should not have "&lt;value&gt;" as
        /// answer." A missing document gives an empty string.
        /// </summary>
        public static string GetWarningMessage(Database db, long qqi_Id)
        {
            StringBuilder sb = new StringBuilder();
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        var question = arrayQuestions.GetDictionary(i);
                        // GetValue(...).ToString() throws when either key is missing.
                        string warningValue = question.GetValue("warningValue").ToString();
                        string answer = question.GetValue("answer").ToString();

                        if (!string.IsNullOrEmpty(warningValue))
                        {
                            string answerControl = question["answerControl"].String;
                            // For choice controls the stored answer is an index. Answer "1" with
                            // display list [Yes, No] and warningValue "No" produces a warning, and
                            // a non-numeric answer makes int.Parse throw.
                            if (answerControl == "Radio" || answerControl == "Dropdown" || answerControl == "DropdownWithOther")
                            {
                                var displayList = question.GetArray("answerControlDisplayList");
                                answer = displayList[int.Parse(answer)].String;
                            }

                            if (answer == warningValue)
                            {
                                sb.AppendLine("");
                                sb.Append(question.GetString("question").ToString());
                                sb.Append(" should not have \"");
                                sb.Append(warningValue);
                                sb.AppendLine("\" as answer.");
                            }
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Decodes the image with Android BitmapFactory as a mutable bitmap, turns every fully
        /// transparent pixel white, and re-encodes it as JPEG at quality 100. Only pixels equal to
        /// Color.Transparent are replaced; partly transparent ones keep their values. GetPixel and
        /// SetPixel run once per pixel, so the cost grows with width times height.
        /// </summary>
        public static byte[] ConvertPNGToJPEG(byte[] input)
        {
            var options = new global::Android.Graphics.BitmapFactory.Options();
            options.InMutable = true;

            global::Android.Graphics.Bitmap bitmap = global::Android.Graphics.BitmapFactory.DecodeByteArray(input, 0, input.Length, options);

            int width = bitmap.Width;
            int height = bitmap.Height;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int pixel = bitmap.GetPixel(x, y);
                    // Color.Transparent.ToArgb() is 0, so only pixels with every channel 0 match.
                    if (pixel == global::Android.Graphics.Color.Transparent.ToArgb())
                        bitmap.SetPixel(x, y, global::Android.Graphics.Color.White);
                }
            }

            var stream = new MemoryStream();
            bitmap.Compress(global::Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Rebuilds the document's "failedQuestions" array from every question flagged itemFailed
        /// or inspectionFailed, copying its answer fields and its files, blobs included, and saves.
        /// Earlier contents are replaced. SaveJsonToAzureStorage leaves this array out of the
        /// uploaded JSON. A missing document throws.
        /// </summary>
        public static void CopyFailedItems(Database db, long qqi_Id)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc == null)
                {
                    throw new Exception("Document not found!");
                }

                using (var mutableDoc = doc.ToMutable())
                {
                    var failedQuestions = new MutableArrayObject();
                    var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        var dictQuestion = arrayQuestions.GetDictionary(i);

                        if (dictQuestion.GetBoolean("itemFailed") || dictQuestion.GetBoolean("inspectionFailed"))
                        {
                            var failedQuestion = new MutableDictionaryObject();
                            CopyInspectionAnswers(dictQuestion, failedQuestion);

                            var files = new MutableArrayObject();
                            CopyInspectionImages(dictQuestion, files);
                            failedQuestion.SetArray("files", files);

                            failedQuestions.AddDictionary(failedQuestion);
                        }
                    }

                    mutableDoc.SetArray("failedQuestions", failedQuestions);
                    db.Save(mutableDoc);
                }
            }
        }

        /// <summary>
        /// Copies eleven answer fields by raw value; a field missing in the source is copied as
        /// null.
        /// </summary>
        public static void CopyInspectionAnswers(DictionaryObject sourceQuestion, MutableDictionaryObject mutableQuestion)
        {
            mutableQuestion.SetValue("qsi_Id", sourceQuestion.GetValue("qsi_Id"));
            mutableQuestion.SetValue("qq_Id", sourceQuestion.GetValue("qq_Id"));
            mutableQuestion.SetValue("answer", sourceQuestion.GetValue("answer"));
            mutableQuestion.SetValue("itemFailed", sourceQuestion.GetValue("itemFailed"));
            mutableQuestion.SetValue("incomplete", sourceQuestion.GetValue("incomplete"));
            mutableQuestion.SetValue("na", sourceQuestion.GetValue("na"));
            mutableQuestion.SetValue("naSetBySys", sourceQuestion.GetValue("naSetBySys"));
            mutableQuestion.SetValue("commentText", sourceQuestion.GetValue("commentText"));
            mutableQuestion.SetValue("inspectionFailed", sourceQuestion.GetValue("inspectionFailed"));
            mutableQuestion.SetValue("passToFutureInspection", sourceQuestion.GetValue("passToFutureInspection"));
            mutableQuestion.SetValue("failedReasons", sourceQuestion.GetValue("failedReasons"));
        }

        /// <summary>
        /// Copies each file entry field by field, blob included. Missing source values come through
        /// as the Couchbase getters' defaults: null, 0 or false.
        /// </summary>
        public static void CopyInspectionImages(DictionaryObject sourceQuestion, MutableArrayObject mutableFiles)
        {
            var arrayFiles = sourceQuestion.GetArray("files") == null ? new MutableArrayObject() : sourceQuestion.GetArray("files");

            for (int i = 0; i < arrayFiles.Count; i++)
            {
                var dictFile = arrayFiles.GetDictionary(i);
                var mutableFile = new MutableDictionaryObject();
                mutableFile.SetString("fileExtension", dictFile.GetString("fileExtension"));
                mutableFile.SetString("filePathId", dictFile.GetString("filePathId"));
                mutableFile.SetString("filename", dictFile.GetString("filename"));
                mutableFile.SetDouble("geoLocX", dictFile.GetDouble("geoLocX"));
                mutableFile.SetDouble("geoLocY", dictFile.GetDouble("geoLocY"));
                mutableFile.SetString("id", dictFile.GetString("id"));
                mutableFile.SetBoolean("isTakenPhoto", dictFile.GetBoolean("isTakenPhoto"));
                mutableFile.SetString("preloadImagePath", dictFile.GetString("preloadImagePath"));
                mutableFile.SetLong("sourceCloneQqi", dictFile.GetLong("sourceCloneQqi"));
                mutableFile.SetString("tag", dictFile.GetString("tag"));
                mutableFile.SetString("timestamp", dictFile.GetString("timestamp"));
                // updatedId is cleared in the copy, while the source entry keeps its own value.
                mutableFile.SetString("updatedId", "");
                mutableFile.SetBoolean("deleted", dictFile.GetBoolean("deleted"));
                // The blob set here is the one read from the source entry, so the copy points at
                // the same content.
                mutableFile.SetBlob("content", dictFile.GetBlob("content"));
                mutableFiles.AddDictionary(mutableFile);
            }
        }

        /// <summary>
        /// Opens the file and reads its JPEG EXIF data with ExifLib's ExifReader.
        /// </summary>
        public static JpegInfo GetPhotoInfo(string filename)
        {
            JpegInfo info = new JpegInfo();

            using (FileStream stream = File.Open(filename, FileMode.Open))
            {
                info = ExifReader.ReadJpeg(stream);
                stream.Close();
            }

            return info;
        }

        /// <summary>
        /// Turns an EXIF time "YYYY:MM:DD hh:mm:ss" into "YYYY-MM-DD hh:mm:ss" by replacing colons
        /// only before the first space, then parses it. Empty input gives DateTime.MinValue, which
        /// CreateMediaInfo replaces with the current time. Input without a space makes Substring
        /// throw.
        /// </summary>
        public static DateTime ConvertTimeFromJpegInfo(string strTime)
        {
            if (string.IsNullOrEmpty(strTime))
                return DateTime.MinValue;

            int index = strTime.IndexOf(" ");
            string value = strTime.Substring(0, index).Replace(":", "-") + strTime.Substring(index);

            return DateTime.Parse(value);
        }

        /// <summary>
        /// Converts degree, minute and second values to decimal degrees and applies the direction
        /// of 1 or -1: [30, 15, 36] with -1 gives -30.26.
        /// </summary>
        public static double ConvertGeoLocationFromJpegInfo(double[] values, int direction)
        {
            double result = direction * (values[0] + values[1] / 60 + values[2] / 3600);

            return result;
        }

        /// <summary>
        /// Rewrites every inspection's dateScheduled to yyyy-MM-dd, parsing the stored value with
        /// DateTime.Parse under the current culture. A value that does not parse throws and stops
        /// the pass. Every inspection is saved, even when its text was already in that form.
        /// </summary>
        public static void FixDateScheduled(Database db)
        {
            using (var query = QueryBuilder.Select(Constants.DocIdResult, Constants.StatusResult, Constants.Qqi_IdResult, Constants.DateScheduledResult)
                .From(DataSource.Database(db))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))))
            {
                var resultSet = query.Execute();

                foreach (var result in resultSet)
                {
                    DateTime dateScheduled = DateTime.Parse(result.GetString("dateScheduled"));
                    var docId = result.GetString("id");

                    using (var doc = db.GetDocument(docId))
                    {
                        using (var mutableDoc = doc.ToMutable())
                        {
                            mutableDoc.SetString("dateScheduled", dateScheduled.ToString("yyyy-MM-dd"));
                            db.Save(mutableDoc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists, under a fixed heading, each question whose qq_Id is in list together with its
        /// current answer as display text. Entries of the form text|value are searched for a value
        /// equal to the answer: ["Pass|1","Fail|2"] with answer 2 prints Fail. Plain entries treat
        /// the answer as an index: ["Yes","No"] with answer 1 prints No, and -1 prints Unanswered.
        /// </summary>
        public static string GetSetValueToValueWarning(Database db, long qqi_Id, List<long> list)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Please verify that the following questions still have appropriate answer!");

            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    var arrayQuestions = doc.GetArray("questions");

                    for (int i = 0; i < arrayQuestions.Count; i++)
                    {
                        var question = arrayQuestions.GetDictionary(i);

                        if (!list.Contains(question.GetLong("qq_Id")))
                            continue;

                        sb.AppendLine("");
                        sb.AppendLine(question.GetString("question"));

                        string answerControl = question.GetString("answerControl");
                        if (answerControl == "Radio" || answerControl == "Dropdown" || answerControl == "DropdownWithOther")
                        {
                            var displayList = question["answerControlDisplayList"].Array;

                            // The loop breaks at the first entry without '|', so a plain list is
                            // handled on the first pass. A pipe list with no matching value prints
                            // no answer line.
                            foreach (var item in displayList)
                            {
                                var parts = item.ToString().Split('|');

                                if (parts.Length > 1)
                                {
                                    if (parts[1] != question.GetValue("answer").ToString())
                                        continue;

                                    sb.AppendLine(parts[0]);
                                    break;
                                }

                                int index = -1;
                                // A non-numeric answer with a plain list ends the loop without an
                                // answer line.
                                if (!int.TryParse(question.GetValue("answer").ToString(), out index))
                                    break;

                                if (index >= 0)
                                    sb.AppendLine(displayList[index].ToString());
                                else
                                    sb.AppendLine("Unanswered");

                                break;
                            }
                        }
                        else
                        {
                            sb.AppendLine(question.GetValue("answer").ToString());
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Recomputes the first matching question's itemFailed and failedInspectionByAnswer from
        /// value, using the string IsItemOf against its failedValue and valueToSetInspectionToFail
        /// lists. It saves and returns at that first match; no match saves nothing, and a missing
        /// document is ignored.
        /// </summary>
        public static void SetFailedInspectionForQuestion(Database db, long qqi_Id, long qqii_Id, string value)
        {
            string docId = Constants.DocPrefix + qqi_Id.ToString();

            using (var doc = db.GetDocument(docId))
            {
                if (doc != null)
                {
                    using (var mutableDoc = doc.ToMutable())
                    {
                        var arrayQuestions = doc.GetArray("questions") == null ? new MutableArrayObject() : doc.GetArray("questions");
                        var mutableQuestionArray = arrayQuestions.ToMutable();

                        for (int i = 0; i < arrayQuestions.Count; i++)
                        {
                            var dictQuestion = arrayQuestions.GetDictionary(i);

                            if (dictQuestion["qqii_Id"].Long == qqii_Id)
                            {
                                var mutableQuestion = dictQuestion.ToMutable();

                                string failedValue = mutableQuestion.Contains("failedValue") ? mutableQuestion["failedValue"].String : "";
                                string valueToSetInspectionToFail = mutableQuestion.Contains("valueToSetInspectionToFail") ? mutableQuestion["valueToSetInspectionToFail"].String : "";

                                // A missing list counts as empty, so the corresponding flag
                                // becomes false instead of keeping its old value.
                                mutableQuestion.SetBoolean("itemFailed", IsItemOf(value, failedValue));
                                mutableQuestion.SetBoolean("failedInspectionByAnswer", IsItemOf(value, valueToSetInspectionToFail));

                                mutableQuestionArray.SetDictionary(i, mutableQuestion);
                                mutableDoc.SetArray("questions", mutableQuestionArray);
                                db.Save(mutableDoc);
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

}
