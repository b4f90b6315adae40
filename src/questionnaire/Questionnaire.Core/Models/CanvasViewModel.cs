/*
 * Loads and stores the drawn canvas elements of one question inside the current project document
 * in the Couchbase Lite database. Get walks the document's "questions" array and, for each
 * question whose qqii_Id matches, turns every stored answer dictionary into a touch object through
 * CreateControlObject. Save does the reverse: GetControlObject serializes each touch object, and
 * GetCanvasImage wraps the rendered canvas as a JPEG blob. Both are written into a mutable copy of
 * the document, which is then saved. The dictionary keys written by GetControlObject and read by
 * CreateControlObject must stay identical for a save-and-load round trip to work.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Questionnaire.Core.Tranforms;
using Questionnaire.Core.Util;
using Couchbase.Lite;
using SkiaSharp;
using System.Linq;

namespace Questionnaire.Core.Models
{
    public sealed class CanvasViewModel : BaseModel<CouchbaseContext>, IDisposable
    {
        /// <summary>
        /// The session passed to the constructor; it supplies the database and the id of the
        /// project document used by Get and Save.
        /// </summary>
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }
        public CanvasViewModel(CouchbaseContext session) : base(session) { }
        /// <summary>
        /// Returns an empty list when the document has no questions array or no question matches;
        /// if several questions share the id, their controls are all appended in document order.
        /// </summary>
        public List<TouchManipulationObject> Get(long qqii_Id)
        {
            List<TouchManipulationObject> ctrls = new List<TouchManipulationObject>();
            
            using (Document doc = UserSession.DocDatabase.GetDocument(UserSession.ProjectItem.ProjectDocId))
            {
                ArrayObject questions = doc.GetArray("questions") ?? new MutableArrayObject();
                
                for (int indx = 0; indx < questions.Count; indx++)
                {
                    if (questions[indx]["qqii_Id"].Long == qqii_Id)
                    {
                        DictionaryObject question = questions.GetDictionary(indx);
                        // A question with no answer array contributes nothing.
                        ArrayObject answers = question.GetArray("answer") ?? new MutableArrayObject();

                        for (int answerIndx = 0; answerIndx < answers.Count; answerIndx++)
                        {
                            DictionaryObject answer = answers.GetDictionary(answerIndx);
                            CreateControlObject(ctrls, answer);
                        }
                    }
                }
            }
            
            return ctrls;
        }
        /// <summary>
        /// Replaces the matching question's answers and files wholesale, so controls not in ctrls
        /// are dropped and any earlier files entry is overwritten by the one new image.
        /// </summary>
        public void Save(long qqii_Id, List<TouchManipulationObject> ctrls, SKImage finalImage)
        {
            using (Document doc = UserSession.DocDatabase.GetDocument(UserSession.ProjectItem.ProjectDocId))
            using (MutableDocument docM = doc.ToMutable())
            {
                // Reads come from the immutable document while writes go to questionW, a mutable
                // copy of the whole array, so untouched questions are written back as they were.
                ArrayObject questions = doc.GetArray("questions") ?? new MutableArrayObject();
                MutableArrayObject questionW = questions.ToMutable();

                for (int indx = 0; indx < questions.Count; indx++)
                {
                    if (questions[indx]["qqii_Id"].Long == qqii_Id)
                    {
                        DictionaryObject question = questions.GetDictionary(indx);
                        MutableDictionaryObject questionWriter = question.ToMutable();
                        MutableArrayObject answers = new MutableArrayObject();
                        
                        // Each control's stored index is its position in ctrls, e.g. the third
                        // control gets index 2, regardless of any index it carried before.
                        for (int answerIndx = 0; answerIndx < ctrls.Count; answerIndx++)
                        {
                            answers.AddDictionary( GetControlObject(ctrls[answerIndx], answerIndx));
                        }

                        questionWriter.SetArray("answer", answers);
                        questionWriter.SetArray("files", GetCanvasImage(finalImage));

                        questionW.SetDictionary(indx, questionWriter);
                    }
                }
                
                // The array is set and the document saved even when no question matched, in which
                // case the questions are rewritten unchanged.
                docM.SetArray("questions", questionW);
                UserSession.DocDatabase.Save(docM);

            }
        }
        
        /// <summary>
        /// Builds a one-entry files array describing the rendered canvas; all metadata apart from
        /// id, timestamp and filePathId gets empty or zero values.
        /// </summary>
        MutableArrayObject GetCanvasImage(SKImage finalImage)
        {
            MutableArrayObject files = new MutableArrayObject();
            // Second resolution in yyMMddHHmmss form, so two images made within the same second
            // get the same id; filePathId below is a fresh GUID on every call.
            string timestamp = DateTime.Now.ToString("yyMMddHHmmss");
            MutableDictionaryObject fileProps = new MutableDictionaryObject();
            fileProps.SetString("id", "Img" + timestamp);
            fileProps.SetString("updatedId", "");
            fileProps.SetString("fileExtension", "jpg");
            fileProps.SetString("filename", "");
            fileProps.SetString("tag", "");
            fileProps.SetBoolean("isTakenPhoto", false);
            fileProps.SetDouble("geoLocX", 0);
            fileProps.SetDouble("geoLocY", 0);
            fileProps.SetDate("timestamp", DateTime.Now);
            fileProps.SetString("filePathId", Guid.NewGuid().ToString());
            fileProps.SetLong("sourceCloneQqi", 0);
            fileProps.SetString("preloadImagePath", "");

            // Quality 100 is the highest JPEG setting; the encoded bytes are copied through a
            // MemoryStream to get the byte array the Blob constructor takes.
            SKData dat = finalImage.Encode(SKEncodedImageFormat.Jpeg, 100);

            using (MemoryStream ms = new MemoryStream())
            {
                dat.SaveTo(ms);
                Blob attachment = new Blob("mine", ms.ToArray());
                fileProps.SetBlob("content", attachment);
            }

            files.AddDictionary(fileProps);

            return files;
        }

        /// <summary>
        /// Serializes one control into an answer dictionary; the type checks are independent, and
        /// an object matching none of the three types is stored with only its index and no
        /// ctrlType.
        /// </summary>
        MutableDictionaryObject GetControlObject(TouchManipulationObject ctrl, int index)
        {
            MutableDictionaryObject answer = new MutableDictionaryObject();
            answer.SetInt("index", index);

            if (ctrl is TouchManipulationBitmap)
            {
                TouchManipulationBitmap bmp = (TouchManipulationBitmap)ctrl;
                answer.SetString("ctrlType", CanvasControlType.BITMAP.ToString());

                Blob bmpImg = new Blob("mine", bmp.GetBitmapBytes);
                answer.SetBlob("bitmap", bmpImg);

                // The four edges are read back by CreateControlObject in the SKRect constructor's
                // left, top, right, bottom order.
                answer.SetFloat("rectLeft", bmp.SelectionRect.Left);
                answer.SetFloat("rectRight", bmp.SelectionRect.Right);
                answer.SetFloat("rectTop", bmp.SelectionRect.Top);
                answer.SetFloat("rectBottom", bmp.SelectionRect.Bottom);
            }
            if (ctrl is TouchManipulationText)
            {
                TouchManipulationText txt = (TouchManipulationText)ctrl;
                answer.SetString("ctrlType", CanvasControlType.TEXT.ToString());
                answer.SetFloat("x", txt.XCoord);
                answer.SetFloat("y", txt.YCoord);
                answer.SetFloat("fontSize", txt.FontSize);
                answer.SetString("text", txt.Text);
                // The SKColor string form is parsed back with SKColor.Parse when loading.
                answer.SetString("color", txt.TextColor.ToString());

            }
            if (ctrl is TouchManipulationPath)
            {
                MutableArrayObject touchPath = new MutableArrayObject();
                TouchManipulationPath path = (TouchManipulationPath)ctrl;
                answer.SetString("ctrlType", CanvasControlType.PATH.ToString());
                // The key is spelled stokeColor here and in CreateControlObject; both sides must
                // change together.
                answer.SetString("stokeColor", path.StokeColor.ToString());
                answer.SetFloat("stokeWidth", path.StokeWidth);

                // Only the path's points are kept, as x/y pairs; CreateControlObject rebuilds them
                // as one polyline, so curve and contour information is not stored.
                for (int pathIndx = 0; pathIndx < path.Path.PointCount; pathIndx++)
                {
                    MutableDictionaryObject point = new MutableDictionaryObject();
                    point.SetFloat("x", path.Path.GetPoint(pathIndx).X);
                    point.SetFloat("y", path.Path.GetPoint(pathIndx).Y);
                    touchPath.AddDictionary(point);
                }

                answer.SetArray("path", touchPath);
            }
            return answer;
        }

        /// <summary>
        /// Rebuilds one control from an answer dictionary and appends it to ctrls; the ctrlType
        /// string must be a CanvasControlType name, as written by GetControlObject, or Enum.Parse
        /// throws.
        /// </summary>
        void CreateControlObject(List<TouchManipulationObject> ctrls, DictionaryObject dict)
        {
            CanvasControlType ctrlType = (CanvasControlType)Enum.Parse(typeof(CanvasControlType), dict.GetString("ctrlType"));
            
            switch (ctrlType)
            {
                case CanvasControlType.BITMAP:
                    Blob bmpImage = dict.GetBlob("bitmap");
                    SKImage img = SKImage.FromEncodedData(bmpImage.Content);
                    SKBitmap bmp = SKBitmap.FromImage(img);
                    SKRect bounds = new SKRect(dict.GetFloat("rectLeft"), dict.GetFloat("rectTop"), dict.GetFloat("rectRight"), dict.GetFloat("rectBottom"));
                    // The helper receives the blob's content stream, which is closed right after
                    // it returns, so the helper must finish reading before then.
                    Helpers.CreateCanvasBitmap(ctrls, dict.GetInt("index"), bmpImage.ContentStream, bounds);
                    bmpImage.ContentStream.Close();
                    break;
                case CanvasControlType.PATH:
                    ArrayObject ptArray = dict.GetArray("path");
                    SKPath path = new SKPath();

                    for (int pathIndx = 0; pathIndx < ptArray.Count; pathIndx++)
                    {
                        DictionaryObject pt = ptArray.GetDictionary(pathIndx);

                        // The first point starts the path with MoveTo and every later point is
                        // joined with LineTo, e.g. three stored points give two straight segments.
                        if (pathIndx == 0)
                        {
                            path.MoveTo(new SKPoint(pt.GetFloat("x"), pt.GetFloat("y")));
                        }
                        else
                        {
                            path.LineTo(new SKPoint(pt.GetFloat("x"), pt.GetFloat("y")));
                        }
                    }

                    // Color and width come back from the same keys GetControlObject wrote.
                    TouchManipulationPath mPath = new TouchManipulationPath(path, dict.GetInt("index"), SKColor.Parse(dict.GetString("stokeColor")), dict.GetFloat("stokeWidth"));
                    ctrls.Add(mPath);
                    break;
                case CanvasControlType.TEXT:
                    TouchManipulationText mTxt = new TouchManipulationText(dict.GetString("text"), dict.GetInt("index"),
                        new SKPoint(dict.GetFloat("x"), dict.GetFloat("y")),
                        SKColor.Parse( dict.GetString("color")),
                        dict.GetFloat("fontSize"));
                    ctrls.Add(mTxt);
                    break;
            }
        }

        /// <summary>
        /// Holds no resources, so disposal has nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
