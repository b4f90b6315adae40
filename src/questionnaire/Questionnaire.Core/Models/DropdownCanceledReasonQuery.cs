/*
 * Lists the cancellation reasons stored on maintenance documents as dropdown items, optionally
 * filtered by market area. GetQuery selects the canceledReasons property of documents whose type
 * equals the given maintenance type, and EnumerateItems turns the resulting array into TModel
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;
using static Questionnaire.Core.Util.Constants;

namespace Questionnaire.Core.Models
{
    public class DropdownCanceledReasonQuery<TModel> : BaseQuery<TModel>
    {
        string MaintenanceType { get; set; }
        int MarketAreaId { get; set; }
        /// <summary>
        /// A marketAreaId of 0, the default, turns market filtering off.
        /// </summary>
        public DropdownCanceledReasonQuery(CouchbaseContext userSession, long qqi_Id, string maintenanceType, int marketAreaId = 0) : base(userSession, qqi_Id)
        {
            MaintenanceType = maintenanceType;
            MarketAreaId = marketAreaId;
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(SelectResult.Expression(Expression.Property("canceledReasons"))
                ).From(DataSource.Database(UserSession.DocDatabase))
                .Where(TypeProperty.EqualTo(Expression.String(MaintenanceType)));
        }

        public override IEnumerable<TModel> EnumerateItems(IArray items)
        {
            if (items != null)
            {
                for (int index = 0; index < items.Count; index++)
                {
                    DictionaryObject reason = items[index].Dictionary;

                    // Reasons without a markets entry, or with an empty one, are shown for every
                    // market area.
                    if (MarketAreaId > 0 && reason.Contains("markets"))
                    {
                        var marketGroup = reason.GetString("markets");

                        if (!string.IsNullOrEmpty(marketGroup))
                        {
                            // markets holds pipe-separated integers; e.g. "3|7|12" keeps the
                            // reason for area 7 and skips it for area 5. Every segment must parse
                            // as an int, or int.Parse throws FormatException.
                            var markets = marketGroup.Split('|')?.Select(int.Parse)?.ToList();

                            if (markets.Count > 0)
                            {
                                bool isContains = false;

                                for (int i = 0; i < markets.Count; i++)
                                {
                                    if (markets[i] == MarketAreaId)
                                    {
                                        isContains = true;
                                        break;
                                    }
                                }

                                if (!isContains)
                                {
                                    continue;
                                }
                            }
                        }
                    }

                    string info = "";

                    // TModel needs a constructor taking (int, string, bool, string); the index is
                    // the reason's position in the full array, so filtered-out reasons leave gaps
                    // in the numbering.
                    yield return (TModel)Activator.CreateInstance(typeof(TModel), new object[] { index, reason["reason"].String, false, info });
                }
            }
        }
    }
}
