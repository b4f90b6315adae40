/*
 * Searches the current project item's questionnaire documents in the Couchbase Lite database and
 * lists matching question texts. A question matches either by containing the search text or by
 * having more image files than allowed. SearchAsync moves the query off the calling thread,
 * DoSearch picks the filter from HasTooManyImages, and the loaders post every change to
 * SearchResults back to the main thread. OpenAsync then opens a question view with a query built
 * from the same mode and SearchText.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Couchbase.Lite.Query;
using Couchbase.Lite;
using Questionnaire.Core.Util;
using Questionnaire.Core.Models;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    public sealed class SearchViewModel : BaseViewModel<SearchModel, CouchbaseContext>, IDisposable
    {
        private string _searchText = "";

        public ObservableCollection<string> SearchResults { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Each read of these properties builds a new Command.
        /// </summary>
        public ICommand SearchCommand => new Command(async () => await SearchAsync());
        public ICommand OpenCommand => new Command(OpenAsync);

        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        /// <summary>
        /// This is a plain property with no change notification, and it chooses the filter mode for
        /// both DoSearch and OpenAsync.
        /// </summary>
        public bool HasTooManyImages { get; set; }
        public string TooManyImagesLabel => $"Questions have more than {Constants.MaxImagesPerQuestion.ToString()} images";

        public SearchViewModel(CouchbaseContext session) : base(session)
        {
        }

        private void DoSearch()
        {
            // Selects the questions array of documents whose type is the questionnaire type and
            // whose Qqi_Id equals the session's current project item.
            using (var query = QueryBuilder.Select(Constants.QuestionResult)
            .From(DataSource.Database(Model.UserSession.DocDatabase))
            .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Model.UserSession.ProjectItem.Qqi_Id)))))
            {
                List<Result> results = query.Execute().ToList();       
                // Each result row clears SearchResults before adding its matches, so when several
                // rows come back only the last row's matches remain.
                foreach (var result in results)
                {
                    if (HasTooManyImages)
                    {
                        LoadSearchImagesResult(result.GetArray("questions"));
                    }
                    else
                    {
                        LoadSearhResult(result.GetArray("questions"));
                    }
                }
            }

        }

        private void LoadSearchImagesResult(ArrayObject items)
        {
            // This runs inside Task.Run, so the clear is queued on the main thread ahead of the
            // adds below rather than done here.
            Device.BeginInvokeOnMainThread(() => SearchResults.Clear());
          
            for (var j = 0; j < items.Count; j++)
            {
                var item = items.GetDictionary(j);
                // A question without a files array counts as having zero files. With a limit of 5,
                // a question with 6 files is listed and one with 5 is not.
                var files = item.GetArray("files") == null ? new MutableArrayObject() : item.GetArray("files");

                if (files.Count > Constants.MaxImagesPerQuestion)
                {
                    var text = item.GetString("question");
                    Device.BeginInvokeOnMainThread(() => SearchResults.Add(text));
                }
            }
        }

        private void LoadSearhResult(ArrayObject items)
        {
            Device.BeginInvokeOnMainThread(() => SearchResults.Clear());
          
            for (var j = 0; j < items.Count; j++)
            {
                var item = items.GetDictionary(j);
                var question = item["question"];
                // string.Contains compares ordinally and is case-sensitive, so "Roof" does not
                // match "roof".
                if (question.String.Contains(SearchText))
                {
                    // Declaring text inside the loop gives each queued lambda its own copy of this
                    // item's value.
                    var text = item.GetString("question");
                    Device.BeginInvokeOnMainThread(() => SearchResults.Add(text));
                }
            }
        }


        public async Task SearchAsync()
        {
            // Task.Run keeps the synchronous database query and result loop off the caller's
            // thread.
            await Task.Run(() => 
            {
                DoSearch();
            });
        }

        public void OpenAsync()
        {
            SearchQuestionQuery query = null;
            // Clears the session's selected section and sets the view title before the question
            // view is created.
            Model.UserSession.SelectedSection = null;
            Model.UserSession.ProjectItem.ViewTitle = "Searched Question(s)";
            if (HasTooManyImages)
            {
                // In image mode the literal "TooManyImages" is passed where the search text would
                // otherwise go.
                query = new SearchQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id, "TooManyImages");   
            }
            else
            {
                query = new SearchQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id, SearchText);   
            }

            RequestNavigation(new QuestionViewModel(Model.UserSession, query, false, false, false), string.Empty);

        }

        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }
    }
}
