/*
 * Lists managers stored on maintenance documents as dropdown items, filtered by review manager
 * group. GetQuery selects the managers property of documents of the given maintenance type, and
 * EnumerateItems builds a TModel for each manager kept.
 */
using System;
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;
using static Questionnaire.Core.Util.Constants;

namespace Questionnaire.Core.Models
{
    public class DropdownManagerQuery<TModel> : BaseQuery<TModel>
    {
        string MaintenanceType { get; set; }
        string ManagerGroup { get; set; }
        int ITypeGroupId { get; set; }
        public DropdownManagerQuery(CouchbaseContext userSession, long qqi_Id, string maintenanceType, string managerGroup, int iTypeGroupId) : base(userSession, qqi_Id)
        {
            MaintenanceType = maintenanceType;
            ManagerGroup = managerGroup;
            ITypeGroupId = iTypeGroupId;
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(SelectResult.Expression(Expression.Property("managers"))
                ).From(DataSource.Database(UserSession.DocDatabase))
                .Where(TypeProperty.EqualTo(Expression.String(MaintenanceType)));
        }

        public override IEnumerable<TModel> EnumerateItems(IArray items)
        {
            if (items != null)
            {
                for (int index = 0; index < items.Count; index++)
                {
                    DictionaryObject user = items[index].Dictionary;
                    // A missing reviewManagerGroup counts as an empty string.
                    string reviewManagerGroup = user.Contains("reviewManagerGroup") ? user["reviewManagerGroup"].String : "";
                    // The group check applies when the user has a group and ITypeGroupId is
                    // positive, when ManagerGroup is anything but "managers", or when ITypeGroupId
                    // is 7; in the last two cases a user with no group is skipped, since splitting
                    // "" yields one empty entry that never matches.
                    if ((!string.IsNullOrEmpty(reviewManagerGroup) && ITypeGroupId > 0) || ManagerGroup != "managers" || ITypeGroupId == 7)
                    {
                        // E.g. group "2|7" keeps the user for ITypeGroupId 7 and drops them for 3.
                        string[] reviewManagers = reviewManagerGroup.Split('|');

                        if (!Array.Exists(reviewManagers, val => val == ITypeGroupId.ToString()))
                        {
                            continue;
                        }
                    }

                    string email = user["email"].String;
                    // info joins the queue name, or an empty string when absent, and the phone
                    // with a pipe, e.g. queue "A" gives "A|" followed by the phone.
                    string info = (user["queueName"] == null ? "" : user["queueName"].String) + "|" + user["phone"].String;

                    // The index is the position in the full managers array, so skipped users leave
                    // gaps.
                    yield return (TModel)Activator.CreateInstance(typeof(TModel), new object[] { index, email, false, info });
                }
            }
        }
    }
}
