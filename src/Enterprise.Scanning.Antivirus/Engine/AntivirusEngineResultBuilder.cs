/*
 * Collects the per-object scan outcomes that engine callbacks report and turns them into an
 * AntivirusScannerResult. Every callback keys its state by object name in _processedObjects and
 * creates an ObjectProcessingInfo the first time a name is seen, so callbacks for the same object
 * may arrive in any mix and order. Content-filtering callbacks go to each per-rule builder, and
 * their answers are reduced to one action. The per-rule detects and exclusions are merged into the
 * object infos only when Build runs, so Build comes after all callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.ExtensionAlgorithms;

namespace Enterprise.Scanning.Antivirus
{
    public sealed class AntivirusEngineResultBuilder : IAntivirusEngineResultBuilder
    {
        #region Fields (2) 

        /// <summary>
        /// One builder per content-filtering rule. Each content-filtering callback consults all of
        /// them, so if this array is empty, GetStrongestAction gets an empty array.
        /// </summary>
        private readonly ContentFilteringPerRuleResultBuilder[] _contentFilteringPerRuleResultBuilders;
        /// <summary>
        /// Keyed by engine object name. GetObjectsFromContainer treats a key that begins with
        /// another key plus "//" as nested inside that object.
        /// </summary>
        private readonly IDictionary<string, ObjectProcessingInfo> _processedObjects = new Dictionary<string, ObjectProcessingInfo>();

        #endregion Fields 

        #region Constructors (1) 

        public AntivirusEngineResultBuilder(
            ContentFilteringPerRuleResultBuilder[] contentFilteringPerRuleResultBuilders)
        {
            _contentFilteringPerRuleResultBuilders = contentFilteringPerRuleResultBuilders;
        }

        #endregion Constructors 

        #region Private Methods (2) 

        /// <summary>
        /// An existing entry is kept with all its flags and threats, so later callbacks add to it
        /// instead of resetting it.
        /// </summary>
        private void AddObjectInfoIfNew(string objectName)
        {
            if (!_processedObjects.ContainsKey(objectName))
            {
                _processedObjects.Add(objectName, new ObjectProcessingInfo(objectName));
            }
        }

        private void StoreAttachmentName(string objectName, string attachmentName)
        {
            AddObjectInfoIfNew(objectName);
            _processedObjects[objectName].AttachmentName = attachmentName;
        }

        #endregion Private Methods 

        #region IAntivirusEngineResultBuilder Members (10)
        
        /// <summary>
        /// Threats accumulate, so an object reported twice carries both ThreatInfo entries, while
        /// the attachment name is overwritten by the last call.
        /// </summary>
        public void OnDetected(string objectName, string attachmentName, ThreatInfo threatInfo)
        {
            AddObjectInfoIfNew(objectName);
            _processedObjects[objectName].AttachmentName = attachmentName;
            _processedObjects[objectName].Threats.Add(threatInfo);
        }

        public void OnError(string objectName)
        {
            AddObjectInfoIfNew(objectName);
            _processedObjects[objectName].IsErrorOccurred = true;
        }

        public void OnTimeout(string objectName)
        {
            AddObjectInfoIfNew(objectName);
            _processedObjects[objectName].IsTimedOut = true;
        }

        public void OnDisinfected(string objectName)
        {
            // Nested objects are found by key prefix: container "m.eml" matches "m.eml//a.zip" and
            // "m.eml//a.zip//b.exe". The container itself is added only if it has its own entry,
            // because the lookup below indexes _processedObjects directly.
            var objectsToMarkAsDisinfected = GetObjectsFromContainer(objectName).ToArray();
            if (_processedObjects.ContainsKey(objectName))
            {
                objectsToMarkAsDisinfected = objectsToMarkAsDisinfected.Concat(objectName.Yield()).ToArray();
            }
            // The guard is given the condition that at least one recorded object was found.
            Guard.CheckTrue(objectsToMarkAsDisinfected.Any(), $"{nameof(objectsToMarkAsDisinfected)}.Any()");

            // Deleted objects are passed over, so if OnDeleted came first for an object, its
            // threats stay not disinfected.
            objectsToMarkAsDisinfected
                .Select(objectNameToMarkAsDisinfected => _processedObjects[objectNameToMarkAsDisinfected])
                .Where(objectToMarkAsDisinfected => !objectToMarkAsDisinfected.IsDeleted)
                .ForEach(objectToMarkAsDisinfected =>
                    objectToMarkAsDisinfected.Threats.ForEach(threat => threat.IsDisinfected = true));
        }
        
        public void OnDeleted(string objectName)
        {
            // Uses the same selection as OnDisinfected: every recorded object nested under
            // objectName, plus objectName itself when it is recorded.
            var objectsForDelete = GetObjectsFromContainer(objectName).ToArray();
            if (_processedObjects.ContainsKey(objectName))
            {
                objectsForDelete = objectsForDelete.Concat(objectName.Yield()).ToArray();
            }
            Guard.CheckTrue(objectsForDelete.Any(), $"{nameof(objectsForDelete)}.Any()");

            objectsForDelete
                .ForEach(objectForDeleteName => _processedObjects[objectForDeleteName].IsDeleted = true);
        }

        /// <summary>
        /// Each per-rule builder gets the object, mask and format. Only the combined action is
        /// returned, and the attachment name is recorded for the object after the combining.
        /// </summary>
        public ContentFilteringDetectAction OnDetectedByMask(string objectName, string attachmentName, string mask, UInt32 formatId)
        {
            var detectActions = _contentFilteringPerRuleResultBuilders.Select(builder => builder.OnDetectedByMask(objectName, mask, formatId)).ToArray();
            var strongestContentFilteringDetectAction = GetStrongestAction(detectActions);
            StoreAttachmentName(objectName, attachmentName);
            return strongestContentFilteringDetectAction;
        }

        public ContentFilteringDetectAction OnDetectedByFormat(string objectName, string attachmentName, UInt32 formatId)
        {
            var detectActions = _contentFilteringPerRuleResultBuilders.Select(builder => builder.OnDetectedByFormat(objectName, formatId)).ToArray();
            var strongestContentFilteringDetectAction = GetStrongestAction(detectActions);
            StoreAttachmentName(objectName, attachmentName);
            return strongestContentFilteringDetectAction;
        }

        public ContentFilteringDetectAction OnDocumentWithMacrosDetected(string objectName, string attachmentName, UInt32 formatId)
        {
            var detectActions = _contentFilteringPerRuleResultBuilders.Select(builder => builder.OnDocumentWithMacrosDetected(objectName, formatId)).ToArray();
            var strongestContentFilteringDetectAction = GetStrongestAction(detectActions);
            StoreAttachmentName(objectName, attachmentName);
            return strongestContentFilteringDetectAction;
        }

        public ContentFilteringDetectAction OnPasswordProtected(string objectName, string attachmentName, UInt32 formatId)
        {
            var detectActions = _contentFilteringPerRuleResultBuilders.Select(builder => builder.OnPasswordProtected(objectName, formatId)).ToArray();
            var strongestContentFilteringDetectAction = GetStrongestAction(detectActions);
            AddObjectInfoIfNew(objectName);
            _processedObjects[objectName].AttachmentName = attachmentName;
            return strongestContentFilteringDetectAction;
        }

        public AntivirusScannerResult Build()
        {
            // Per-rule results may name objects that no engine callback reported, and those
            // objects get new entries here. Detects and exclusions are appended to what each
            // object already holds, one element per rule result.
            var contentFilteringPerRules = _contentFilteringPerRuleResultBuilders.Select(builder => builder.Build());
            foreach (var contentFilteringPerRule in contentFilteringPerRules)
            {
                foreach (var detect in contentFilteringPerRule.Detects)
                {
                    AddObjectInfoIfNew(detect.Key);
                    _processedObjects[detect.Key].ContentFilteringPerRuleDetects =
                        _processedObjects[detect.Key].ContentFilteringPerRuleDetects.Concat(detect.Value.Yield()).ToArray();
                }

                foreach (var exclusion in contentFilteringPerRule.Exclusions)
                {
                    AddObjectInfoIfNew(exclusion.Key);
                    _processedObjects[exclusion.Key].ContentFilteringPerRuleExclusions =
                        _processedObjects[exclusion.Key].ContentFilteringPerRuleExclusions.Concat(exclusion.Value.Yield()).ToArray();
                }
            }

            return new AntivirusScannerResult(_processedObjects.Values);
        }

        #endregion IAntivirusEngineResultBuilder Members 

        #region Methods (2) 

        private IEnumerable<string> GetObjectsFromContainer(string containerObjectName)
        {
            return _processedObjects.Keys.Where(objectName => objectName.StartsWith(containerObjectName + "//"));
        }

        /// <summary>
        /// Skip wins over everything, then None comes next. Delete is returned only when every
        /// action is Delete. For example, {Delete, None} gives None and {None, Skip, Delete} gives
        /// Skip.
        /// </summary>
        private static ContentFilteringDetectAction GetStrongestAction(ContentFilteringDetectAction[] contentFilteringDetectActions)
        {
            Guard.CheckTrue(contentFilteringDetectActions.Any(), $"{nameof(contentFilteringDetectActions)}.Any");

            if (contentFilteringDetectActions.Any(action => action == ContentFilteringDetectAction.Skip))
            {
                return ContentFilteringDetectAction.Skip;
            }
            if (contentFilteringDetectActions.Any(action => action == ContentFilteringDetectAction.None))
            {
                return ContentFilteringDetectAction.None;
            }

            Guard.CheckTrue(contentFilteringDetectActions.All(action => action == ContentFilteringDetectAction.Delete), "Exclude actions");
            return ContentFilteringDetectAction.Delete;
        }

        #endregion Methods 
    }
}
