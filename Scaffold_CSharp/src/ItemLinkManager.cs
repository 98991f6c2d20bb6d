using System;
using System.Collections.Generic;
using System.Linq;

using log4net;
using log4net.Config;

using M6Geometry;
using M6Geometry.ObjectProperties;
using M6Geometry.Persistence;
using M6Geometry.Query;

using m6pb_cs;

using Google.ProtocolBuffers.Collections;

using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace Scaffold_CSharp
{
    /// <summary>
    /// Manages how ItemLinkRecords are created and resolved.
    /// </summary>
    public class ItemLinkManager
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Supplies the persistence interop and the active project or group id used by every record
        /// query.
        /// </summary>
        private Managers managers;

        /// <summary>
        /// Constructs an instance of ItemLinkManager.
        /// </summary>
        /// 
        public ItemLinkManager(Managers managers)
        {
            this.managers = managers;
        }

        #region Constants
        // These are the ITEM_LINK_TYPE_XXX names  used in the ItemLink between a parent item and its subordinate item;
        // for example an Issue and an IssueAttachment.  The convention is to simply prefix the name of the
        // subordinate item type with the name of the parent item type.  Note ProjectReportLogoAttachment is an exception
        // so it is listed first.
        public static readonly string ITEM_LINK_TYPE_ProjectReportLogoAttachment = "ProjectReportLogoAttachment";
        public static readonly string ITEM_LINK_TYPE_IssueAttachment = "IssueAttachment";
        public static readonly string ITEM_LINK_TYPE_IssueHistoryAttachment = "IssueHistoryAttachment";
        public static readonly string ITEM_LINK_TYPE_InspectionAttachment = "InspectionAttachment";
        public static readonly string ITEM_LINK_TYPE_ChecklistAttachment = "ChecklistAttachment";
        public static readonly string ITEM_LINK_TYPE_ChecklistQuestionAttachment = "ChecklistQuestionAttachment";
        public static readonly string ITEM_LINK_TYPE_DailyInspectionLogAttachment = "DailyInspectionLogAttachment";
        public static readonly string ITEM_LINK_TYPE_SignatureAttachment = "SignatureAttachment";
        public static readonly string ITEM_LINK_TYPE_CxItemAttachment = "CxItemAttachment";
        public static readonly string ITEM_LINK_TYPE_CxItemPhaseAttachment = "CxItemPhaseAttachment";

        // These provide for convenience in the otherwise Issue/IssueHistory-exclusive ReportsFilterManagerStructures
        // Please keep this alphabetized
        public static readonly string ITEM_LINK_TYPE_Issue = "Issue";
        public static readonly string ITEM_LINK_TYPE_IssueHistory = "IssueHistory";

        // This item link type relates a task item to its comment items.
        public static readonly string ITEM_LINK_TYPE_Comment = "Comment";

        public static readonly string ITEM_LINK_TYPE_Inspection = "Inspection";
        public static readonly string ITEM_LINK_TYPE_InspectionHistory = "InspectionHistory";

        public static readonly string ITEM_LINK_TYPE_Checklist = "Checklist";
        public static readonly string ITEM_LINK_TYPE_ChecklistQuestion = "Checklist Question";
        public static readonly string ITEM_LINK_TYPE_ChecklistQuestionResponse = "Checklist Question Response";

        public static readonly string ITEM_LINK_TYPE_DailyInspectionLog = "Daily Inspection Log";

        // Allow items to be linked to assets
        public static readonly string ITEM_LINK_TYPE_Asset = "Asset";

        // Allows Issues to be linked to NNCs
        public static readonly string ITEM_LINK_TYPE_NNC = "NNC";

        // Allows Field Observation to be linked to other items
        public static readonly string ITEM_LINK_TYPE_FieldObservation = "Field Observation";

        // Allows CxItem to be linked to other items
        public static readonly string ITEM_LINK_TYPE_CxItem = "CxItem";

        // Allows CxItemPhase to be linked to other items
        public static readonly string ITEM_LINK_TYPE_CxItemPhase = "CxItemPhase";
        #endregion

        #region Resolving ItemLinks between an Item and an Item of a different type
        /// <summary>
        /// A ItemLinkResultSet lists the set of item keys of a given item type that can be reached from keyA by
        /// following a contiguous set of intermediate links.
        /// </summary>
        public class ItemLinkResultSet
        {
            public string contextPath { get; set; }
            public List<Guid> keyPath { get; set; }
            public string subjectItemType { get; set; }
            public Guid subjectKey { get; set; }
            public string linkedItemType { get; set; }
            public List<Guid> linkedKeyList { get; set; }

            /// <summary>
            /// This static method takes a list of item type context paths and return the item type at the end
            /// of each contextPath.  It returns the common item type if they're all the same, or null if there
            /// are differences.
            /// </summary>
            /// <param name="contextPathList"></param>
            /// <returns></returns>
            public static string getCommonTargetItemType(List<string> contextPathList)
            {
                // Returns the last section of every path if they all agree, and null on the first
                // mismatch. An empty list also gives null, so null does not by itself mean the
                // paths disagree. "Issue.IssueHistory" and "IssueHistory" share "IssueHistory".
                bool differencesFound = false;
                string commonItemType = null;

                foreach (string contextPath in contextPathList)
                {
                    // Split always returns at least one element, so the last section is never null
                    // for a non-null path. A path with no dots is its own last section.
                    var contextSections = contextPath.Split('.');
                    string lastItemOfContextPath = contextSections.LastOrDefault();

                    if (null != commonItemType)
                    {
                        if (!lastItemOfContextPath.Equals(commonItemType))
                        {
                            differencesFound = true;
                            break;
                        }
                    }
                    else
                    {
                        commonItemType = lastItemOfContextPath;
                    }
                }

                if (differencesFound)
                {
                    return null;
                }

                return commonItemType;
            }


            // A result set (i.e. chain of item links) directly represents a direct link if it contains
            // no intermediate item keys in the item link chain.
            public bool resultSetRepresentsADirectLink()
            {
                // Only meaningful after keyPath has been set. The top-level walk starts it empty,
                // so any single-section path yields a direct link.
                return (keyPath.Count == 0);
            }

            public override string ToString()
            {
                // Uses linkedKeyList.Count, so linkedKeyList must be set before this is called.
                return string.Format("Links to {0} from {1} {2}s", subjectItemType, linkedKeyList.Count, linkedItemType);
            }
        }

        /// <summary>
        /// Register a WorkItemDataSource for item type 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="wids"></param>
        public void RegisterWorkItemDataSource(string key, WorkItemDataSource wids)
        {
            // Registering a type a second time replaces the earlier data source.
            workItemDataSourceMap[key] = wids;
        }

        /// <summary>
        /// Get the WorkItemDataSource for the input ItemType
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public WorkItemDataSource GetWorkItemDataSource(string key)
        {
            // Returns null rather than throwing for an unregistered type, so callers must check.
            if (workItemDataSourceMap.ContainsKey(key))
            {
                return workItemDataSourceMap[key];
            }

            return null;
        }

        public void Reset()
        {
            logger.Info("Reset()");
        }


        // Maps item types to work item data sources
        private Dictionary<string, WorkItemDataSource> workItemDataSourceMap = new Dictionary<string, WorkItemDataSource>();

        /// <summary>
        /// This interface exists to eliminate a circular dependency between PersistenceManagerInterop and
        /// SignatureManagerInterop.
        /// </summary>
        public interface WorkItemDataSource
        {
            bool hasParentItemType(string itemType);

            string parentItemType(string itemType);

            /// <summary>
            /// Given an item type and key, return the Record that represents the item with that key.
            /// </summary>
            /// <param name="itemType"></param>
            /// <param name="key"></param>
            /// <returns></returns>
            Record getRecordForItemType(string itemType, Guid key);

            /// <summary>
            /// Return all the keys of all the items that exist with that item type.
            /// </summary>
            /// <param name="itemType"></param>
            /// <returns></returns>
            List<Guid> getAllVisibleKeysOfItemType(string itemType);

            /// <summary>
            /// Given a parent item, such as an Issue or Inspection, return the keys of the items whose type
            /// is the input item type, such as IssueHistory or InspectionHistory.
            /// </summary>
            /// <param name="itemType"></param>
            /// <param name="parentKey"></param>
            /// <returns></returns>
            List<Guid> getAllVisibleKeysOfItemTypeThatAreChildrenOfParentKey(string itemType, Guid parentKey);

            /// <summary>
            /// Given a child item, such as an IssueHistory or InspectionHistory, return the keys of the items whose type
            /// is the input item type, such as Issue or Inspection.
            /// </summary>
            /// <param name="itemType"></param>
            /// <param name="childKey"></param>
            /// <returns></returns>
            List<Guid> getAllVisibleKeysOfItemTypeThatAreParentsOfChildKey(string itemType, Guid childKey);

            /// <summary>
            /// Return the true/false on whether or not the logged in user can see this item... or candidate for filtering.
            /// </summary>
            /// <param name="itemType"></param>
            /// <param name="key"></param>
            /// <returns></returns>
            bool userCanSeeItemWithType(string itemType, Guid key);

            /// <summary>
            /// Given an item type and key, return a short simple record identifier.
            /// </summary>
            /// <param name="itemType"></param>
            /// <param name="key"></param>
            /// <returns></returns>
            string getHumanReadableIdentifierForItemType(string itemType, Guid key);
        }

        /// <summary>
        /// This interface provides a filter for a ItemLinkResultSet.
        /// </summary>
        public interface ItemLinkFilter
        {
            /// <summary>
            /// Returns whether or not the link between one ItemLinkResultSet and the next should be included. This
            /// is useful for only including links between items whose visibility is determined.
            /// </summary>
            /// <param name="itemType"></param>
            /// <param name="key"></param>
            /// <returns></returns>
            bool linkResultSetShouldIncludeItemOfType(string itemType, Guid key);
        }

        /// <summary>
        /// Given key and an associated item of type subjectItemType, use the item links and contextPath.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="subjectItemType"></param>
        /// <param name="contextPathList"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public List<ExcelVEOAddIn.ItemLinkRecord> GetItemLinkRecordsBetweenKeyAndItemType(Guid key, string subjectItemType, List<string> contextPathList, ItemLinkFilter filter)
        {
            // The chains are resolved first, then for every key at the end of a chain the stored
            // ItemLinkRecords joining that key to the result set's subject type are gathered.
            List<ItemLinkResultSet> itemLinkResultSetList = GetItemLinksBetweenKeyAndItemType(key, subjectItemType, contextPathList, filter);
            List<ExcelVEOAddIn.ItemLinkRecord> itemLinkRecordList = new List<ExcelVEOAddIn.ItemLinkRecord>();

            foreach (ItemLinkResultSet itemLinkResultSet in itemLinkResultSetList)
            {
                foreach (Guid linkedItemKey in itemLinkResultSet.linkedKeyList)
                {
                    // These are NOT the direct links from the merge key, but the direct links from
                    // the indirect keys returned by this method.
                    itemLinkRecordList.AddRange(GetItemLinksBetweenKeyAndItemType(linkedItemKey, itemLinkResultSet.subjectItemType));
                }
            }

            return itemLinkRecordList;
        }

        /// <summary>
        /// Given key and an associated item of type subjectItemType, count the number of links between them using the
        /// item links and contextPath.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="subjectItemType"></param>
        /// <param name="contextPathList"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public int GetItemLinkCountBetweenKeyAndItemType(Guid key, string subjectItemType, List<string> contextPathList, ItemLinkFilter filter)
        {
            // Sums linkedKeyList sizes over all result sets. An item reached through several
            // chains or intermediates is counted once per arrival. For example, two Issues each
            // linked to the same Asset give a count of 2.
            List<ItemLinkResultSet> itemLinkResultSetList = GetItemLinksBetweenKeyAndItemType(key, subjectItemType, contextPathList, filter);

            int totalLinkedCount = 0;

            foreach (ItemLinkResultSet itemLinkResultSet in itemLinkResultSetList)
            {
                totalLinkedCount += itemLinkResultSet.linkedKeyList.Count;
            }

            return totalLinkedCount;
        }


        /// <summary>
        /// Returns a list of ItemLinkResultSets describing the linked items of the target item type.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="subjectItemType"></param>
        /// <param name="contextPathList"></param>
        /// <returns></returns>
        public List<ItemLinkResultSet> GetItemLinksBetweenKeyAndItemType(Guid key, string subjectItemType, List<string> contextPathList)
        {
            // Same as the overload taking a filter, with no filter, so only the visibility check
            // limits results.
            return GetItemLinksBetweenKeyAndItemType(key, subjectItemType, contextPathList, null);
        }

        /// <summary>
        /// Returns a list of ItemLinkResultSets describing the linked items of the target item type.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="subjectItemType"></param>
        /// <param name="contextPathList"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public List<ItemLinkResultSet> GetItemLinksBetweenKeyAndItemType(Guid key, string subjectItemType, List<string> contextPathList, ItemLinkFilter filter)
        {
            List<ItemLinkResultSet> itemLinkResultSetList = new List<ItemLinkResultSet>();

            foreach (string contextPath in contextPathList)
            {
                // Each context path is walked separately from the same root, with an empty
                // keyPath. All result sets from every path accumulate into one list in path order.
                // An empty contextPathList returns an empty list.
                getKeyListForAssociatedItemsBetweenKeyAndItemType(key, subjectItemType, contextPath, new List<Guid>(), contextPath, filter, itemLinkResultSetList);
            }

            return itemLinkResultSetList;
        }


        /// <summary>
        /// Given an ordered set of link item types (ordered by source-to-target conceptually), and a target
        /// item type, find the set of keys that point to such items.
        /// 
        /// This works recursively by iterating over the input list of key types.  During that loop
        /// it works as follows:
        ///     1.  Find each link from the starting item to the first item type listed that is just an
        ///         item party link.
        ///     2.  For each item found in step 1, gets the list of item keys of the input target item type 
        ///         via that link type. 
        ///     3.  For each item key in step 2, repeat the algorithm.
        ///     
        /// This ends when the code reaches an empty list in step 3 or it reaches the end of the list of
        /// item types.
        /// 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="itemType"></param>
        /// <param name="contextPath"></param>
        /// <param name="keyPath"></param>
        /// <param name="fullContextPath"></param>
        /// <param name="filter"></param>
        /// <param name="resultSetList"></param>
        /// <returns></returns>
        public List<Guid> getKeyListForAssociatedItemsBetweenKeyAndItemType(Guid key, string itemType, string contextPath, List<Guid> keyPath, string fullContextPath, ItemLinkFilter filter, List<ItemLinkResultSet> resultSetList)
        {
            // contextPath is a dot-separated chain of item types, read source to target. Item type
            // names can therefore never contain '.', and the constants use spaces instead.
            string[] contextPathSections = contextPath.Split('.');

            // The first section is the type reached from key in one hop. With key K of type
            // "Asset" and path "Issue.IssueHistory", this finds the Issue keys linked to K.
            List<Guid> keyList = getKeysOfType(contextPathSections[0], key, itemType, filter);

            // Check to see if this is the last section of the context path.
            if (1 == contextPathSections.Length)
            {
                ItemLinkResultSet itemLinkResultSet = new ItemLinkResultSet();
                itemLinkResultSet.contextPath = fullContextPath;
                // keyPath holds the intermediate keys walked to reach this leaf. It is empty for a
                // single-section path, which is what resultSetRepresentsADirectLink tests.
                itemLinkResultSet.keyPath = keyPath;
                itemLinkResultSet.subjectItemType = itemType;
                itemLinkResultSet.subjectKey = key;
                itemLinkResultSet.linkedItemType = contextPathSections[0];
                itemLinkResultSet.linkedKeyList = keyList;
                resultSetList.Add(itemLinkResultSet);

                return keyList;
            }
            else
            {
                // Drops the first section, so "Issue.IssueHistory" becomes "IssueHistory". The
                // first occurrence Remove finds is always at index 0.
                List<string> shorterIdList = new List<string>(contextPathSections);
                shorterIdList.Remove(contextPathSections[0]);   // first item
                string shorterContextPath = string.Join(".", shorterIdList.ToArray());

                List<Guid> allLinkedItemKeyList = new List<Guid>();

                foreach (Guid indirectKey in keyList)
                {
                    // Each branch gets its own copy of keyPath. Sibling branches must not share
                    // one list, because every result set keeps a reference to the list it was
                    // given.
                    List<Guid> currentKeyPath = new List<Guid>(keyPath);
                    currentKeyPath.Add(indirectKey);

                    // Recurses one level down. The intermediate key becomes the subject and the
                    // section just consumed becomes its item type. Recursion depth equals the
                    // number of sections. An empty keyList ends this branch without adding a
                    // result set.
                    List<Guid> itemList = getKeyListForAssociatedItemsBetweenKeyAndItemType(indirectKey, contextPathSections[0], shorterContextPath, currentKeyPath, fullContextPath, filter, resultSetList);

                    allLinkedItemKeyList.AddRange(itemList);
                }

                // Returns the union of leaf keys over all branches, in walk order. A key reachable
                // through two intermediates appears twice.
                return allLinkedItemKeyList;
            }
        }

        #region getKeysOfType
        /// <summary>
        /// Resolves the item keys of type itemTypeB linked to keyA, which is of type itemTypeA.
        /// Both types need a registered WorkItemDataSource; if either is missing the error is
        /// logged and an empty list is returned, so a typo in a context path yields no results
        /// rather than an exception.
        /// </summary>
        private List<Guid> getKeysOfType(string itemTypeB, Guid keyA, string itemTypeA, ItemLinkFilter filter)
        {
            List<Guid> linkedItemKeys = new List<Guid>();

            // Check to see if the two itemTypes are both Records.
            if (!workItemDataSourceMap.ContainsKey(itemTypeA))
            {
                logger.ErrorFormat("No WorkItemDataSource registered for {0}", itemTypeA);
                return linkedItemKeys;
            }

            if (!workItemDataSourceMap.ContainsKey(itemTypeB))
            {
                logger.ErrorFormat("No WorkItemDataSource registered for {0}", itemTypeB);
                return linkedItemKeys;
            }

            WorkItemDataSource wdsA = workItemDataSourceMap[itemTypeA];
            WorkItemDataSource wdsB = workItemDataSourceMap[itemTypeB];

            // Check to see if the orders of the ItemTypes are swapped by checking to see if parent child relationship.
            if (wdsB.hasParentItemType(itemTypeB) && wdsB.parentItemType(itemTypeB).Equals(itemTypeA))
            {
                // keyA is the parent here, so its children of type B are fetched from B's data
                // source.
                linkedItemKeys = wdsB.getAllVisibleKeysOfItemTypeThatAreChildrenOfParentKey(itemTypeB, keyA);
            }
            else if (wdsA.hasParentItemType(itemTypeA) && wdsA.parentItemType(itemTypeA).Equals(itemTypeB))
            {
                // keyA is the child here, so A's data source is asked for its parents of type B.
                linkedItemKeys = wdsA.getAllVisibleKeysOfItemTypeThatAreParentsOfChildKey(itemTypeB, keyA);
            }
            else
            {
                // Find all item_link entries that connect A to B.
                List<ExcelVEOAddIn.ItemLinkRecord> itemLinkRecordList = GetItemLinksBetweenKeyAndItemType(keyA, itemTypeB);

                foreach (ExcelVEOAddIn.ItemLinkRecord itemLinkRecord in itemLinkRecordList)
                {
                    // Determine which set we're dealing with.
                    string linkedItemType = (itemLinkRecord.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_ITEM_TYPE_B).ValueString.Equals(itemTypeB)) ?
                        itemLinkRecord.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_ITEM_TYPE_B).ValueString :
                        itemLinkRecord.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_ITEM_TYPE_A).ValueString;
                    // The key is chosen by the subject's side. If the record's A key is
                    // keyA, keyA sat on the A end, so KEY_B is the linked key; otherwise
                    // KEY_A is.
                    Guid linkedItemKey = m6pb_cs.Guid.Convert((m6pb_cs.Guid.Convert(itemLinkRecord.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_KEY_A).ValueGuid).Equals(keyA)) ?
                        itemLinkRecord.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_KEY_B).ValueGuid :
                        itemLinkRecord.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_KEY_A).ValueGuid);

                    // Accumulate the results.
                    WorkItemDataSource wds = workItemDataSourceMap[linkedItemType];

                    // Stored links are returned only when the logged-in user can see the linked
                    // item. The parent/child branches above rely on their data source's "visible"
                    // queries for the same rule.
                    if (wds.userCanSeeItemWithType(linkedItemType, linkedItemKey))
                    {
                        linkedItemKeys.Add(linkedItemKey);
                    }
                }
            }

            // Check to see if the ItemLinkFilter wants to exclude some keys.
            if (null != filter)
            {
                // Iterates a copy made by ToList, because removing from the list being enumerated
                // would throw InvalidOperationException.
                foreach (Guid aLinkedItemKey in linkedItemKeys.ToList())
                {
                    if (!filter.linkResultSetShouldIncludeItemOfType(itemTypeB, aLinkedItemKey))
                    {
                        linkedItemKeys.Remove(aLinkedItemKey);
                    }
                }
            }

            return linkedItemKeys;
        }
        #endregion
        #endregion


        #region Resolving item links using low level query interfaces and data structures
        #region Private Helper Methods
        /// <summary>
        /// Matches stored links whose A end is key and whose B end has itemType, i.e. links
        /// pointing away from key. If the query fails or has no response, the list is empty.
        /// </summary>
        public List<ExcelVEOAddIn.ItemLinkRecord> GetItemLinksFromKeyToItemType(Guid key, string itemType)
        {
            List<ExcelVEOAddIn.ItemLinkRecord> itemLinkRecordList = new List<ExcelVEOAddIn.ItemLinkRecord>();

            QueryParticle.Builder guidQueryParticle = RecordQueryHelper.CreateGuidMatchParticle(key, ExcelVEOAddIn.ItemLinkRecord.FMD_KEY_A);
            QueryParticle.Builder itemTypeQueryParticle = RecordQueryHelper.CreateStringMatchParticle(itemType, ExcelVEOAddIn.ItemLinkRecord.FMD_ITEM_TYPE_B);

            QueryParticle.Builder queryParticle = RecordQueryHelper.CreateQueryParticleAND(
                guidQueryParticle,
                itemTypeQueryParticle
            );

            RecordQuery.Builder recordQueryBuilder = RecordQueryHelper.CreateRecordQuery(queryParticle, ExcelVEOAddIn.ItemLinkRecord.RecordMetadataId);

            // The query runs against whichever project or group is active at call time, so results
            // follow the current network selection.
            PersistenceManagerResult pmr = managers.PersistenceManagerInterop.QueryRecordTable(managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId(), recordQueryBuilder.Build());

            if (pmr.Success && (null != pmr.QueryResponse))
            {
                foreach (m6pb_cs.Record pbRecord in pmr.QueryResponse.RecordList)
                {
                    ExcelVEOAddIn.ItemLinkRecord itemLinkRecord = Record.FromRecord(pbRecord) as ExcelVEOAddIn.ItemLinkRecord;

                    if (null == itemLinkRecord)
                    {
                        logger.WarnFormat("Unable to create ItemLinkRecord from {0}", Record.FromRecord(pbRecord).DebugString());
                        continue;
                    }

                    itemLinkRecordList.Add(itemLinkRecord);
                }
            }

            return itemLinkRecordList;
        }

        /// <summary>
        /// Mirror of GetItemLinksFromKeyToItemType: key on the B end, itemType on the A end, i.e.
        /// links pointing at key.
        /// </summary>
        public List<ExcelVEOAddIn.ItemLinkRecord> GetItemLinksToKeyFromItemType(Guid key, string itemType)
        {
            List<ExcelVEOAddIn.ItemLinkRecord> itemLinkRecordList = new List<ExcelVEOAddIn.ItemLinkRecord>();

            QueryParticle.Builder guidQueryParticle = RecordQueryHelper.CreateGuidMatchParticle(key, ExcelVEOAddIn.ItemLinkRecord.FMD_KEY_B);
            QueryParticle.Builder itemTypeQueryParticle = RecordQueryHelper.CreateStringMatchParticle(itemType, ExcelVEOAddIn.ItemLinkRecord.FMD_ITEM_TYPE_A);

               QueryParticle.Builder queryParticle = RecordQueryHelper.CreateQueryParticleAND(
                guidQueryParticle,
                itemTypeQueryParticle
            );

            RecordQuery.Builder recordQueryBuilder = RecordQueryHelper.CreateRecordQuery(queryParticle, ExcelVEOAddIn.ItemLinkRecord.RecordMetadataId);

            PersistenceManagerResult pmr = managers.PersistenceManagerInterop.QueryRecordTable(managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId(), recordQueryBuilder.Build());

            if (pmr.Success && (null != pmr.QueryResponse))
            {
                foreach (m6pb_cs.Record pbRecord in pmr.QueryResponse.RecordList)
                {
                    ExcelVEOAddIn.ItemLinkRecord itemLinkRecord = Record.FromRecord(pbRecord) as ExcelVEOAddIn.ItemLinkRecord;

                    if (null == itemLinkRecord)
                    {
                        logger.WarnFormat("Unable to create ItemLinkRecord from {0}", Record.FromRecord(pbRecord).DebugString());
                        continue;
                    }

                    itemLinkRecordList.Add(itemLinkRecord);
                }
            }

            return itemLinkRecordList;
        }
        #endregion

        public List<ExcelVEOAddIn.ItemLinkRecord> GetItemLinksBetweenKeyAndItemType(Guid key, string itemType)
        {
            // Outgoing links come first, then incoming ones. A link is found by one query or the
            // other depending on which end holds key.
            List<ExcelVEOAddIn.ItemLinkRecord> itemLinkRecordListA = GetItemLinksFromKeyToItemType(key, itemType);
            List<ExcelVEOAddIn.ItemLinkRecord> itemLinkRecordListB = GetItemLinksToKeyFromItemType(key, itemType);

            itemLinkRecordListA.AddRange(itemLinkRecordListB);

            return itemLinkRecordListA;
        }
        #endregion


        #region Built in Linq Based Query Extensions
        /// <summary>
        /// These methods provide the Linq style query extensions on this implementation of LinkManager.
        /// </summary>
        public List<ExcelVEOAddIn.ItemLinkRecord> From(Guid key, string itemType)
        {
            List<ExcelVEOAddIn.ItemLinkRecord> itemLinkRecordList = new List<ExcelVEOAddIn.ItemLinkRecord>();

            QueryParticle.Builder guidQueryParticle = RecordQueryHelper.CreateGuidMatchParticle(key, ExcelVEOAddIn.ItemLinkRecord.FMD_KEY_A);
            QueryParticle.Builder itemTypeQueryParticle = RecordQueryHelper.CreateStringMatchParticle(itemType, ExcelVEOAddIn.ItemLinkRecord.FMD_ITEM_TYPE_B);

            QueryParticle.Builder queryParticle = RecordQueryHelper.CreateQueryParticleAND(
                guidQueryParticle,
                itemTypeQueryParticle
            );

            RecordQuery.Builder recordQueryBuilder = RecordQueryHelper.CreateRecordQuery(queryParticle, ExcelVEOAddIn.ItemLinkRecord.RecordMetadataId);

            PersistenceManagerResult pmr = managers.PersistenceManagerInterop.QueryRecordTable(managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId(), recordQueryBuilder.Build());

            if (pmr.Success && (null != pmr.QueryResponse))
            {
                foreach (m6pb_cs.Record pbRecord in pmr.QueryResponse.RecordList)
                {
                    ExcelVEOAddIn.ItemLinkRecord itemLinkRecord = Record.FromRecord(pbRecord) as ExcelVEOAddIn.ItemLinkRecord;

                    if (null == itemLinkRecord)
                    {
                        logger.WarnFormat("Unable to create ItemLinkRecord from {0}", Record.FromRecord(pbRecord).DebugString());
                    }

                    itemLinkRecordList.Add(itemLinkRecord);
                }
            }

            return itemLinkRecordList;
        }


        /// <summary>
        /// Queries the same way as GetItemLinksToKeyFromItemType: key on the B end and itemType on
        /// the A end.
        /// </summary>
        public List<ExcelVEOAddIn.ItemLinkRecord> To(Guid key, string itemType)
        {
            List<ExcelVEOAddIn.ItemLinkRecord> itemLinkRecordList = new List<ExcelVEOAddIn.ItemLinkRecord>();

            QueryParticle.Builder guidQueryParticle = RecordQueryHelper.CreateGuidMatchParticle(key, ExcelVEOAddIn.ItemLinkRecord.FMD_KEY_B);
            QueryParticle.Builder itemTypeQueryParticle = RecordQueryHelper.CreateStringMatchParticle(itemType, ExcelVEOAddIn.ItemLinkRecord.FMD_ITEM_TYPE_A);

            QueryParticle.Builder queryParticle = RecordQueryHelper.CreateQueryParticleAND(
                guidQueryParticle,
                itemTypeQueryParticle
            );

            RecordQuery.Builder recordQueryBuilder = RecordQueryHelper.CreateRecordQuery(queryParticle, ExcelVEOAddIn.ItemLinkRecord.RecordMetadataId);

            PersistenceManagerResult pmr = managers.PersistenceManagerInterop.QueryRecordTable(managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId(), recordQueryBuilder.Build());

            if (pmr.Success && (null != pmr.QueryResponse))
            {
                foreach (m6pb_cs.Record pbRecord in pmr.QueryResponse.RecordList)
                {
                    ExcelVEOAddIn.ItemLinkRecord itemLinkRecord = Record.FromRecord(pbRecord) as ExcelVEOAddIn.ItemLinkRecord;

                    if (null == itemLinkRecord)
                    {
                        logger.WarnFormat("Unable to create ItemLinkRecord from {0}", Record.FromRecord(pbRecord).DebugString());
                    }

                    itemLinkRecordList.Add(itemLinkRecord);
                }
            }

            return itemLinkRecordList;
        }

        public List<ExcelVEOAddIn.ItemLinkRecord> Between(Guid key, string itemType)
        {
            // The From results are followed by the To results, matching
            // GetItemLinksBetweenKeyAndItemType.
            List<ExcelVEOAddIn.ItemLinkRecord> itemLinkRecordList1 = From(key, itemType);
            itemLinkRecordList1.AddRange(To(key, itemType));

            return itemLinkRecordList1;
        }
        #endregion
    }
}
