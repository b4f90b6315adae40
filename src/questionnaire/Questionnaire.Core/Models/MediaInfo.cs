/*
 * Only Content, Tag and Deleted raise PropertyChanged, so only those three update bound views. The
 * other properties are plain values read at save time. Parent points back to the question cell
 * that owns the file.
 */
using System;

namespace Questionnaire.Core.Models
{
    // A photo or PDF attached to a question (one entry of its files[]); Mode tells the save what to do with it.
    public class MediaInfo : NotifyPropertyChanged
    {
        private byte[] _content;
        private string _tag;
        private bool _deleted;

        public string Id { get; set; }
        public string UpdatedId { get; set; }
        public string Filename { get; set; }
        public string FileExtension { get; set; }
        public string FilePathId { get; set; }
        public string PreloadImagePath { get; set; }
        public long SourceCloneQqi { get; set; }
        public string Mode { get; set; }
        public bool TagUpdateOnly { get; set; }
        public bool IsTakenPhoto { get; set; }
        public double GeoLocX { get; set; }
        public double GeoLocY { get; set; }
        public DateTime Timestamp { get; set; }
        public QuestionCellModel Parent { get; set; }
        public bool DisableIncomingEvent { get; set; }

        public byte[] Content
        {
            get { return _content; }
            // Arrays compare by reference: assigning a new array with the same bytes still
            // notifies, while refilling the current array in place does not.
            set { SetProperty(ref _content, value); }
        }

        public string Tag
        {
            get { return _tag; }
            set { SetProperty(ref _tag, value); }
        }

        public bool Deleted
        {
            get { return _deleted; }
            set { SetProperty(ref _deleted, value); }
        }
    }
}
