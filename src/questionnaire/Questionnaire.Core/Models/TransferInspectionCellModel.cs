/*
 * Bindable row for one inspector in a transfer list, filled from a Couchbase dictionary. It
 * carries background and foreground colours that notify bindings when set.
 */
using System;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
	public class TransferInspectionCellModel: NotifyPropertyChanged, IDisposable
	{
        public long InspectorId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string QueueName { get; set; }

		private Xamarin.Forms.Color _backgroundColor;
		public Xamarin.Forms.Color BackgroundColor
		{
			get => _backgroundColor;

			set
			{
				SetProperty(ref _backgroundColor, value);
				RaisePropertyChanged(nameof(BackgroundColor));
			}
		}

		private Xamarin.Forms.Color _foregroundColor;
		public Xamarin.Forms.Color ForegroundColor
		{
			get => _foregroundColor;

			set
			{
				SetProperty(ref _foregroundColor, value);
				RaisePropertyChanged(nameof(ForegroundColor));
			}
		}

		public TransferInspectionCellModel(Couchbase.Lite.IDictionaryObject source)
        {
			// Reads the id, name, email, phone and queueName keys; the id is read as a Long. The
			// colours stay at their default until they are assigned.
			InspectorId = source["id"].Long;
			Name = source["name"].String;
			Email = source["email"].String;
			Phone = source["phone"].String;
			QueueName = source["queueName"].String;
        }

		public void Dispose()
		{
		}
	}
}
