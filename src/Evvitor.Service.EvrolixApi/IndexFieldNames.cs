/*
 * Holds index field names as string constants, split into one nested class for Evvitor's own
 * tracking fields and one for the index's standard fields. Most names are a type prefix ending in
 * a dot followed by a key, for example '_str.' plus 'title'. The prefixes that appear are '_raw.',
 * '_str.', '_int.', '_long.', '_store.', '_facet.', '_date.' and '_hash.'. The bare prefixes STR,
 * RAW, INT, LONG, STORE, FACET and DATE are exposed as well, which lets a name be built for a key
 * that is not listed. Evrolix keys are lowercase, while the Evvitor ones keep camel case.
 */
using System;

namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// Static and constant-only, so nothing here runs at run time. As C# const values, the strings
    /// are copied into any assembly that reads them, and a changed string takes effect there only
    /// after that assembly is rebuilt.
    /// </summary>
    public static class IndexFieldNames
    {
        /// <summary>
        /// Inside IndexFieldNames the simple name Evvitor resolves to this nested class, not to the
        /// Evvitor root namespace, so code added in this file that needs the namespace must write
        /// global::Evvitor. These fields tie an indexed entry to Evvitor's version, content, tenant
        /// and container identifiers.
        /// </summary>
        public static class Evvitor
        {
            /// <summary>
            /// The identifier fields use the '_raw.' prefix, like the ACL fields of the Evrolix
            /// class, while scope and change date below use '_str.' and the lcid field uses
            /// '_int.'.
            /// </summary>
            public const string VERSIONID_NAME = "_raw.versionId";
            public const string CONTENTID_NAME = "_raw.contentId";
            /// <summary>
            /// This differs from Evrolix.TENANT, which is '_raw.tenant'; the two strings name
            /// different fields, so values written under one are not found under the other.
            /// </summary>
            public const string TENANTID_NAME = "_raw.tenantId";
            public const string CONTAINERID_NAME = "_raw.containerId";
            /// <summary>
            /// Keys here keep camel case, as in 'originLink' and 'versionId', unlike the lowercase
            /// Evrolix keys, so the exact spelling has to be copied rather than derived from the
            /// constant name.
            /// </summary>
            public const string LINK_NAME = "_raw.originLink";

            /// <summary>
            /// Scope is kept as a '_str.' field; this constant fixes only the field name, and the
            /// scope values themselves are supplied by whoever writes the document.
            /// </summary>
            public const string SCOPE_NAME = "_str.scope";
            /// <summary>
            /// The dated Evrolix constants DATE_BACKUP through DATE_VERSION use '_long.', but the
            /// change date sits under '_str.', so a value meant for it should not be assumed to
            /// share their format.
            /// </summary>
            public const string CHANGEDON_NAME = "_str.changedOn";
            /// <summary>
            /// This is the only '_int.' field in this class; the Evrolix class uses the same prefix
            /// for its counts, such as '_int.wordcount' and '_int.pagecount'.
            /// </summary>
            public const string LCID_NAME = "_int.lcid";
        }

        /// <summary>
        /// Evrolix Index Fields
        /// </summary>
        public static class Evrolix
        {
            /// <summary>
            /// The Evrolix constants run mostly in alphabetical order and many share one
            /// declaration. Each value is its prefix plus a lowercase key, as ABOUTME is '_str.'
            /// plus 'aboutme'. Counts use '_int.', the dated fields '_long.', the ACL, enclosing,
            /// connector and mail thread ids '_raw.', and IMAGE_BASE64 and BOOST_TERMS '_store.'.
            /// DATE is only the '_date.' prefix, and no full name here is built on it.
            /// </summary>
            public const string ABOUTME = "_str.aboutme";
            public const string ABSTRACT = "_str.abstract";

            /// <summary>
            /// Account, ID, Aliases
            /// </summary>
            public const string ACCOUNT = "_str.account";

            /// <summary>
            /// A comma-separated const declaration defines each listed name separately with its own
            /// value; only the type and modifiers are shared. The four ACL names split allow and
            /// deny, each with a folder variant, all under '_raw.'.
            /// </summary>
            public const string ACL_ALLOW = "_raw.aclallow",
                ACL_ALLOW_FOLDER = "_raw.aclallowfolder",
                ACL_DENY = "_raw.acldeny",
                ACL_DENY_FOLDER = "_raw.acldenyfolder",
                ADDRESS = "_str.address",
                ALL_RECIPIENTS = "_str.allrecipients",
                APPLICATION = "_str.application",
                APPLICATION_VERSION = "_str.applicationversion";

            /// <summary>
            /// attachment
            /// </summary>
            public const string ATTACHMENT = "_str.attachment";

            /// <summary>
            /// Author, ID
            /// </summary>
            public const string AUTHOR = "_str.author",
                AUTHORIZATION = "_str.authorization",
                BASE_FILE_LOCATION = "_str.basefilelocation",
                BCC = "_str.bcc",
                BODY = "_str.body",
                /// <summary>
                /// bodyclean
                /// </summary>
                BODY_CLEAN = "_str.bodyclean",
                /// <summary>
                /// bodyshort
                /// </summary>
                BODY_SHORT = "_str.bodyshort";

            /// <summary>
            /// boost-terms
            /// </summary>
            public const string BOOST_TERMS = "_store.boost-terms";

            /// <summary>
            /// bytecount
            /// </summary>
            public const string BYTE_COUNT = "_int.bytecount";

            /// <summary>
            /// category
            /// </summary>
            public const string CATEGORY = "_str.category",
                CC = "_str.cc",
                CELLPHONE = "_str.cellphone",
                /// <summary>
                /// charcount
                /// </summary>
                CHAR_COUNT = "_int.charcount",
                /// <summary>
                /// charcountwithspace
                /// </summary>
                CHAR_WITH_SPACE_COUNT = "_int.charcountwithspace",
                CHECKED_BY = "_str.checkedby";

            /// <summary>
            /// Further down, CONNECTOR and CONNECTOR_ID carry the same summary yet are two
            /// different fields, '_str.connector' and '_raw.connectorid'. The three connector
            /// failure fields sit under '_raw.' as well.
            /// </summary>
            public const string CLIENT = "_str.client";

            /// <summary>
            /// Several '_str.' fields have a '_facet.' twin with the same key, such as COMPANY and
            /// FACET_COMPANY or CATEGORY and FACET_CATEGORY. The pairing cannot always be made by
            /// swapping the prefix: FACET_FILE_EXTENSION is '_facet.extension' while FILE_EXTENSION
            /// is '_str.fileextension', and FACET_LAST_MODIFIED has no '_str.' counterpart here.
            /// </summary>
            public const string COMPANY = "_str.company";

            /// <summary>
            /// Evrolix connector id
            /// </summary>
            public const string CONNECTOR = "_str.connector";

            /// <summary>
            /// Evrolix connector failure class
            /// </summary>
            public const string CONNECTOR_FAILURE_CLASS = "_raw.connectorfailureclass";

            /// <summary>
            /// Evrolix connector failure exception
            /// </summary>
            public const string CONNECTOR_FAILURE_EXCEPTION = "_raw.connectorfailureexception";

            /// <summary>
            /// Evrolix connector failure message
            /// </summary>
            public const string CONNECTOR_FAILURE_MSG = "_raw.connectorfailuremessage";

            /// <summary>
            /// Evrolix connector id
            /// </summary>
            public const string CONNECTOR_ID = "_raw.connectorid";

            /// <summary>
            /// Creator, ID
            /// </summary>
            public const string CREATOR = "_str.creator";

            /// <summary>
            /// date
            /// </summary>
            public const string DATE = "_date.",
                /// <summary>
                /// datebackup
                /// </summary>
                DATE_BACKUP = "_long.datebackup",
                /// <summary>
                /// datecompleted
                /// </summary>
                DATE_COMPLETED = "_long.datecompleted",
                /// <summary>
                /// datecreated
                /// </summary>
                DATE_CREATED = "_long.datecreated",
                /// <summary>
                /// datedttmcreated
                /// </summary>
                DATE_DTTM_CREATED = "_long.datedttmcreated",
                /// <summary>
                /// datedttmlastprint
                /// </summary>
                DATE_DTTM_LAST_PRINT = "_long.datedttmlastprint",
                /// <summary>
                /// datedttmrevised
                /// </summary>
                DATE_DTTM_REVISED = "_long.datedttmrevised",
                /// <summary>
                /// datelastaccess
                /// </summary>
                DATE_LAST_ACCESS = "_long.datelastaccess",
                /// <summary>
                /// datelastmodified
                /// </summary>
                DATE_LAST_MODIFIED = "_long.datelastmodified",
                /// <summary>
                /// datelastprinted
                /// </summary>
                DATE_LAST_PRINTED = "_long.datelastprinted",
                /// <summary>
                /// datelastsaved
                /// </summary>
                DATE_LAST_SAVED = "_long.datelastsaved",
                /// <summary>
                /// daterecorded
                /// </summary>
                DATE_RECORDED = "_long.daterecorded",
                /// <summary>
                /// daterevision
                /// </summary>
                DATE_REVISION = "_long.daterevision",
                /// <summary>
                /// dateversion
                /// </summary>
                DATE_VERSION = "_long.dateversion",
                DEPARTMENT = "_str.department",
                DESCRIPTION = "_str.description",
                DESTINATION = "_str.destination",
                DIRECT_PARENT = "_str.directparent",
                DISPOSITION = "_str.disposition",
                DIVISION = "_str.division",
                /// <summary>
                /// documentlanguages
                /// </summary>
                DOCUMENT_LANGUAGES = "_str.documentlanguages",
                /// <summary>
                /// doctemplate
                /// </summary>
                DOC_TEMPLATE = "_str.doctemplate",
                /// <summary>
                /// doctype
                /// </summary>
                DOC_TYPE = "_str.doctype",
                /// <summary>
                /// Editor, ID
                /// </summary>
                EDITOR = "_str.editor",
                /// <summary>
                /// editminutes
                /// </summary>
                EDIT_MINUTES = "_int.editminutes",
                EMAIL = "_str.email",
                /// <summary>
                /// enclosingdocid
                /// </summary>
                ENCLOSING_DOC_ID = "_raw.enclosingdocid",
                /// <summary>
                /// enclosingfile
                /// </summary>
                ENCLOSING_FILE = "_str.enclosingfile",
                /// <summary>
                /// enclosingmailid
                /// </summary>
                ENCLOSING_MAIL_ID = "_raw.enclosingmailid",
                /// <summary>
                /// facet
                /// </summary>
                FACET = "_facet.",
                /// <summary>
                /// application
                /// </summary>
                FACET_APPLICATION = "_facet.application",
                /// <summary>
                /// author
                /// </summary>
                FACET_AUTHOR = "_facet.author",
                /// <summary>
                /// bcc
                /// </summary>
                FACET_BCC = "_facet.bcc",
                /// <summary>
                /// facetcategory
                /// </summary>
                FACET_CATEGORY = "_facet.category",
                /// <summary>
                /// facetcc
                /// </summary>
                FACET_CC = "_facet.cc",
                /// <summary>
                /// facetcompany
                /// </summary>
                FACET_COMPANY = "_facet.company",
                /// <summary>
                /// docType
                /// </summary>
                FACET_DOC_TYPE = "_facet.doctype",
                /// <summary>
                /// enclosingFile
                /// </summary>
                FACET_ENCLOSING_FILE = "_facet.enclosingfile",
                /// <summary>
                /// extension
                /// </summary>
                FACET_FILE_EXTENSION = "_facet.extension",
                /// <summary>
                /// from
                /// </summary>
                FACET_FROM = "_facet.from",
                /// <summary>
                /// indexname
                /// </summary>
                FACET_INDEX_NAME = "_facet.indexname",
                /// <summary>
                /// label
                /// </summary>
                FACET_LABEL = "_facet.label",
                /// <summary>
                /// facetlastmodified
                /// </summary>
                FACET_LAST_MODIFIED = "_facet.lastmodified",
                /// <summary>
                /// facetlastmodifiedmonth
                /// </summary>
                FACET_LAST_MODIFIED_MONTH = "_facet.lastmodifiedmonth",
                /// <summary>
                /// facetlastmodifiedyear
                /// </summary>
                FACET_LAST_MODIFIED_YEAR = "_facet.lastmodifiedyear",
                /// <summary>
                /// lastsavedby
                /// </summary>
                FACET_LAST_SAVED_BY = "_facet.lastsavedby",
                /// <summary>
                /// manager
                /// </summary>
                FACET_MANAGER = "_facet.manager",
                /// <summary>
                /// facetparent
                /// </summary>
                FACET_PARENT = "_facet.parent",
                /// <summary>
                /// parentCategory
                /// </summary>
                FACET_PARENT_CAT = "_facet.parentcategory",
                /// <summary>
                /// parentfolder
                /// </summary>
                FACET_PARENT_FOLDER = "_facet.parentfolder",
                /// <summary>
                /// person
                /// </summary>
                FACET_PERSON = "_facet.person",
                /// <summary>
                /// facetsize
                /// </summary>
                FACET_SIZE = "_facet.size",
                /// <summary>
                /// source
                /// </summary>
                FACET_SOURCE = "_facet.source",
                FACET_SPACE = "_facet.space",
                /// <summary>
                /// status
                /// </summary>
                FACET_STATUS = "_facet.status",
                /// <summary>
                /// subject
                /// </summary>
                FACET_SUBJECT = "_facet.subject",
                /// <summary>
                /// to
                /// </summary>
                FACET_TO = "_facet.to",
                /// <summary>
                /// fileextension
                /// </summary>
                FILE_EXTENSION = "_str.fileextension",
                FOLDER_URL = "_str.folderurl",
                FORWARD_TO = "_str.forwardto",
                /// <summary>
                /// _store.
                /// </summary>
                STORE = "_store.",
                /// <summary>
                /// _str.
                /// </summary>
                STR = "_str.",
                /// <summary>
                /// _raw.
                /// </summary>
                RAW = "_raw.",
                FROM = "_str.from",
                GROUP = "_str.group",
                FILENAME = "_str.filename",
                FIRSTNAME = "_str.firstname",
                HOSTNAME = "_raw.hostname",
                IM = "_str.im",
                IMAGE = "_str.image",
                IMAGE_BASE64 = "_store.imagebase64",
                INDEX_NAME = "_str.indexname",
                /// <summary>
                /// int
                /// </summary>
                INT = "_int.",
                IN_REPLY_TO = "_str.inreplyto",
                KEYWORD = "_str.keyword",
                LABEL = "_str.label",
                LANGUAGE = "_str.language",
                LANGUAGES = "_str.languages",
                LASTNAME = "_str.lastname",
                LAST_SAVED_BY = "_str.lastsavedby",
                /// <summary>
                /// linecount
                /// </summary>
                LINE_COUNT = "_int.linecount",
                LINKS_DIRTY = "_str.linksdirty",
                LINKS_UP_TO_DATE = "_str.linksuptodate",
                LOCATION = "_str.location",
                /// <summary>
                /// long
                /// </summary>
                LONG = "_long.",
                MAILTHREAD_INDEX = "_raw.mailthreadindex",
                MAILTHREAD_INDEX_BASE = "_raw.mailthreadindexbase",
                MAILTHREAD_TOPIC = "_raw.threadtopic",
                MAIL_STOP = "_str.mailstop",
                MANAGER = "_str.manager",
                MATTER = "_str.matter",
                /// <summary>
                /// mediaclipcount
                /// </summary>
                MEDIA_CLIP_COUNT = "_int.mediaclipcount",
                /// <summary>
                /// mediaheight
                /// </summary>
                MEDIA_HEIGHT = "_int.mediaheight",
                /// <summary>
                /// mediawidth
                /// </summary>
                MEDIA_WIDTH = "_int.mediawidth",
                MIMETYPE = "_str.mimetype",
                /// <summary>
                /// notescount
                /// </summary>
                NOTE_COUNT = "_int.notescount",
                OFFICE = "_str.office",
                OPERATOR = "_str.operator",
                OWNER = "_str.owner",
                /// <summary>
                /// pagecount
                /// </summary>
                PAGE_COUNT = "_int.pagecount",
                /// <summary>
                /// paragraphcount
                /// </summary>
                PARAGRAPH_COUNT = "_int.paragraphcount",
                PARENT = "_str.parent",
                PARENT_CAT = "_str.parentcategory",
                PARENT_FOLDER = "_str.parentfolder",
                PARENT_URL = "_str.parenturl",
                PHONE = "_str.phone",
                POSITION = "_str.position",
                PROJECT = "_str.project",
                PUBLISHER = "_str.publisher",
                PURPOSE = "_str.purpose",
                RECEIVED_FROM = "_str.receivedfrom",
                RECORDED_BY = "_str.recordedby",
                REFERENCE = "_str.reference",
                REVISION_NOTES = "_str.revisionnotes",
                REVISION_NUMBER = "_int.revisionnumber",
                SCALE_CROP = "_str.scalecrop",
                SECTION = "_str.section",
                SECURITY = "_str.security",
                SEMANTIC = "_raw.semantic",
                SHARED_DOC = "_str.shareddoc",
                SIZE = "_int.size",
                SKILLS = "_str.skills",
                SLIDE_COUNT = "_int.slidecount",
                SORT = "_raw.sort",
                SOURCE = "_str.source",
                SOURCE_APPLICATION = "_str.sourceapplication",
                SPACE = "_str.space",
                SPACE_URL = "_str.spaceurl",
                STATUS = "_str.status",
                STORE_KEY = "_raw.storekey",
                SUBJECT = "_str.subject",
                TENANT = "_raw.tenant",
                TITLE = "_str.title",
                TO = "_str.to",
                TYPIST = "_str.typist",
                URL = "_str.url";

            /// <summary>
            /// The Obsolete attribute makes each use of this constant raise a compiler warning, not
            /// an error. It is the only '_hash.' name in the class.
            /// </summary>
            [Obsolete("Marked as deprecated in Java FIELDS.class")]
            public const string URL_BASE64 = "_hash.urlbase64";

            /// <summary>
            /// VERSION_NUMBER is a '_str.' field while REVISION_NUMBER above is '_int.', so the two
            /// number fields do not share a type prefix; WEBSITE also sits after WORD_COUNT, out of
            /// the alphabetical run.
            /// </summary>
            public const string VERSION_NOTES = "_str.versionnotes",
                VERSION_NUMBER = "_str.versionnumber",
                /// <summary>
                /// wordcount
                /// </summary>
                WORD_COUNT = "_int.wordcount",
                WEBSITE = "_str.website",
                XMP_META_DATA = "_str.xmpmetadata";
        }
    }
}
