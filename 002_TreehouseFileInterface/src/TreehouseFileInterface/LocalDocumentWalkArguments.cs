/*
 * Holds the options for walking local documents: which properties and references to gather, how
 * deep and wide to go, and where to look for where-used documents. The byte constants are bit
 * flags that callers combine with bitwise OR into PropertyTypesToGet, ReferenceTypesToGet and
 * WhereUsedOptions. Either constructor leaves SearchFoldersForWhereUsed non-null, so
 * AddSearchFolderForWhereUsed can append to it directly.
 */
using System.Collections.Generic;
using System.IO;

namespace TreehouseFileInterface
{
    public class LocalDocumentWalkArguments
    {
        /// <summary>
        /// Property flags are powers of two so they combine with bitwise OR, for example Basic |
        /// Tags gives 9; All sets every bit.
        /// </summary>
        public const byte PropertyType_None = 0;
        public const byte PropertyType_Basic = 1;
        public const byte PropertyType_Custom = 2;
        public const byte PropertyType_ConfigurationSpecific = 4;
        public const byte PropertyType_Tags = 8;
        public const byte PropertyType_All = 255;

        /// <summary>
        /// Reference flags follow the same bit scheme; Model | XRef gives 17, and All (255) also
        /// covers bits no named flag uses.
        /// </summary>
        public const byte ReferenceType_None = 0;
        public const byte ReferenceType_Model = 1;
        public const byte ReferenceType_External = 2;
        public const byte ReferenceType_Hyperlink = 4;
        public const byte ReferenceType_Attachment = 8;
        public const byte ReferenceType_XRef = 16;
        public const byte ReferenceType_OLE = 32;
        public const byte ReferenceType_All = 255;

        public const byte WhereUsedDocumentType_None = 0;
        public const byte WhereUsedDocumentType_Part = 1;
        public const byte WhereUsedDocumentType_Assembly = 2;
        public const byte WhereUsedDocumentType_Drawing = 4;
        public const byte WhereUsedDocumentType_All = 255;
        /// <summary>
        /// These two folder-search flags share the byte with the document-type flags, so All (255)
        /// also switches both of them on.
        /// </summary>
        public const byte WhereUsedSearchDocumentFolder = 8;
        public const byte WhereUsedSearchDocumentSubfolders = 16;

        public bool CacheDocumentPreviews {
            get;
            set;
        }
        public bool GetConfigurations {
            get;
            set;
        }

        public int MaximumReferenceDepth {
            get;
            set;
        }

        public int MaximumWhereUsedHeight {
            get;
            set;
        }

        public int MaximumPeerWidth {
            get;
            set;
        }

        public int PropertyTypesToGet {
            get;
            set;
        }

        public int ReferenceTypesToGet {
            get;
            set;
        }

        public List<string> SearchFoldersForWhereUsed {
            get;
            set;
        }

        public byte WhereUsedOptions {
            get;
            set;
        }

        /// <summary>
        /// Defaults ask for no properties, references or configurations and zero limits, while
        /// WhereUsedOptions starts at 255 with every type and folder bit set.
        /// </summary>
        public LocalDocumentWalkArguments() {
            CacheDocumentPreviews = false;
            GetConfigurations = false;
            PropertyTypesToGet = PropertyType_None;
            ReferenceTypesToGet = ReferenceType_None;
            MaximumReferenceDepth = 0;
            MaximumWhereUsedHeight = 0;
            MaximumPeerWidth = 0;
            SearchFoldersForWhereUsed = new List<string>();
            WhereUsedOptions = WhereUsedDocumentType_All;
        }

        public LocalDocumentWalkArguments(byte propertyTypesToGet, byte referenceTypesToGet,
                                          bool cacheDocumentPreviews, bool getConfigurations, int maximumReferenceDepth, 
                                          int maximumWhereUsedHeight, int maximumPeerWidth, byte whereUsedOptions, 
                                          bool searchStartingDocumentFolderForWhereUsed, List<string> searchFoldersForWhereUsed) { 

            CacheDocumentPreviews = cacheDocumentPreviews;
            GetConfigurations = getConfigurations;
            PropertyTypesToGet = propertyTypesToGet;
            ReferenceTypesToGet = referenceTypesToGet;
            MaximumReferenceDepth = maximumReferenceDepth;
            MaximumWhereUsedHeight = maximumWhereUsedHeight;
            MaximumPeerWidth = maximumPeerWidth;
            WhereUsedOptions = whereUsedOptions;
            // A null list is replaced with an empty one; a supplied list is kept by reference, so
            // later additions also show up in the caller's list.
            if (searchFoldersForWhereUsed == null) {
                SearchFoldersForWhereUsed = new List<string>();
            }
            else {
                SearchFoldersForWhereUsed = searchFoldersForWhereUsed;
            }
        }

        /// <summary>
        /// Only a path naming a directory that exists at call time is added; others, null included,
        /// are dropped silently, and duplicates are not filtered.
        /// </summary>
        public void AddSearchFolderForWhereUsed(string newSearchFolderPath) {
            if (Directory.Exists(newSearchFolderPath)) {
                SearchFoldersForWhereUsed.Add(newSearchFolderPath);
            }
        }

    }
}
