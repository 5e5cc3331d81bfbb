/*
 * Exposes a block of display strings as read-only static properties of the partial Messages class.
 * Each property fetches its text by a fixed key through ResourceManager, passing resourceCulture;
 * both are defined in another part of the class. Nothing is stored here, so every read performs a
 * fresh lookup, and a change to resourceCulture shows up on the next read of any property. The
 * properties do not depend on each other and can be read in any order. A caller gets exactly what
 * the lookup yields for its key, so the resource data must hold an entry under each literal used
 * below.
 */
namespace XenAdmin
{
    public partial class Messages
    {
        /// <summary>
        /// Every property in this block follows this shape: a static getter with no setter and no
        /// backing field. Code therefore cannot assign a different text, and the value always
        /// reflects the resource lookup at the moment of the call.
        /// </summary>
        public static string DR_WIZARD_PRECHECKPAGE_DESELECT
        {
            // The getter keeps no cache, so each access repeats the lookup. A loop that reads the
            // same property many times does one lookup per read; hold the result in a local if
            // that matters.
            get
            {
                // The key literal ties this property to its resource entry. Throughout the block
                // it equals the property name character for character. Renaming only the property
                // keeps lookups working. Editing only the literal points the property at a
                // different entry.
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_DESELECT", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_FAILED
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_FAILED", resourceCulture);
            }
        }

        /// <summary>
        /// HEADER, TEXT and the two TITLE variants below are separate resource entries. A
        /// translation supplies each one on its own, and no property derives its text from another.
        /// </summary>
        public static string DR_WIZARD_PRECHECKPAGE_HEADER
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_HEADER", resourceCulture);
            }
        }

        /// <summary>
        /// The _FAILBACK and _FAILOVER variants differ only by suffix. Each is its own key and its
        /// own entry, so picking between them is left entirely to the caller.
        /// </summary>
        public static string DR_WIZARD_PRECHECKPAGE_NEXT_FAILBACK
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_NEXT_FAILBACK", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_NEXT_FAILOVER
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_NEXT_FAILOVER", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_OK
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_OK", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_PROBLEM
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_PROBLEM", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_RESOLVE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_RESOLVE", resourceCulture);
            }
        }

        /// <summary>
        /// The three STATUS keys are independent lookups. Adding a further status means adding both
        /// a property here and an entry with the identical key in the resource data.
        /// </summary>
        public static string DR_WIZARD_PRECHECKPAGE_STATUS_FAILURE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_STATUS_FAILURE", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_STATUS_RUNNING
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_STATUS_RUNNING", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_STATUS_SUCCESS
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_STATUS_SUCCESS", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_TEXT
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_TEXT", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_TITLE_FAILBACK
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_TITLE_FAILBACK", resourceCulture);
            }
        }

        public static string DR_WIZARD_PRECHECKPAGE_TITLE_FAILOVER
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PRECHECKPAGE_TITLE_FAILOVER", resourceCulture);
            }
        }

        /// <summary>
        /// Most PROBLEM keys in this run come paired with a _HELPMESSAGE key. The two halves of a
        /// pair share nothing at runtime; each is fetched by its own literal and can be read
        /// without the other.
        /// </summary>
        public static string DR_WIZARD_PROBLEM_EXISTING_APPLIANCE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_EXISTING_APPLIANCE", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_EXISTING_APPLIANCE_HELPMESSAGE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_EXISTING_APPLIANCE_HELPMESSAGE", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_EXISTING_VM
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_EXISTING_VM", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_EXISTING_VM_HELPMESSAGE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_EXISTING_VM_HELPMESSAGE", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_HA_ENABLED
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_HA_ENABLED", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_LOCAL_STORAGE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_LOCAL_STORAGE", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_LOCAL_STORAGE_HELPMESSAGE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_LOCAL_STORAGE_HELPMESSAGE", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_MISSING_MULTIPLE_SRS
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_MISSING_MULTIPLE_SRS", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_MISSING_MULTIPLE_SRS_HELPMESSAGE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_MISSING_MULTIPLE_SRS_HELPMESSAGE", resourceCulture);
            }
        }

        /// <summary>
        /// _NO_INFO is a third, separate entry beside MISSING_MULTIPLE_SRS and its _HELPMESSAGE.
        /// Reading one of the three never triggers a lookup of the others.
        /// </summary>
        public static string DR_WIZARD_PROBLEM_MISSING_MULTIPLE_SRS_NO_INFO
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_MISSING_MULTIPLE_SRS_NO_INFO", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_MISSING_SR
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_MISSING_SR", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_MISSING_SR_HELPMESSAGE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_MISSING_SR_HELPMESSAGE", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_RUNNING_APPLIANCE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_RUNNING_APPLIANCE", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_RUNNING_APPLIANCE_HELPMESSAGE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_RUNNING_APPLIANCE_HELPMESSAGE", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_RUNNING_VM
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_RUNNING_VM", resourceCulture);
            }
        }

        public static string DR_WIZARD_PROBLEM_RUNNING_VM_HELPMESSAGE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_PROBLEM_RUNNING_VM_HELPMESSAGE", resourceCulture);
            }
        }

        /// <summary>
        /// The RECOVERPAGE keys come in triples ending in _DRYRUN, _FAILBACK and _FAILOVER, for
        /// COMPLETE, CONTINUE and IN_PROGRESS. That gives nine distinct entries, each fetched by
        /// its full literal key.
        /// </summary>
        public static string DR_WIZARD_RECOVERPAGE_COMPLETE_DRYRUN
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_COMPLETE_DRYRUN", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_COMPLETE_FAILBACK
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_COMPLETE_FAILBACK", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_COMPLETE_FAILOVER
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_COMPLETE_FAILOVER", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_CONTINUE_DRYRUN
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_CONTINUE_DRYRUN", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_CONTINUE_FAILBACK
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_CONTINUE_FAILBACK", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_CONTINUE_FAILOVER
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_CONTINUE_FAILOVER", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_IN_PROGRESS_DRYRUN
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_IN_PROGRESS_DRYRUN", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_IN_PROGRESS_FAILBACK
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_IN_PROGRESS_FAILBACK", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_IN_PROGRESS_FAILOVER
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_IN_PROGRESS_FAILOVER", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_OVERALL_PROGRESS
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_OVERALL_PROGRESS", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_RECOVER_FROM
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_RECOVER_FROM", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_RECOVERING_FROM
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_RECOVERING_FROM", resourceCulture);
            }
        }

        /// <summary>
        /// The four STATUS keys that follow (COMPLETED, FAILED, PENDING, WORKING) are plain
        /// independent lookups. The class holds no mapping from any status value to them.
        /// </summary>
        public static string DR_WIZARD_RECOVERPAGE_STATUS_COMPLETED
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_STATUS_COMPLETED", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_STATUS_FAILED
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_STATUS_FAILED", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_STATUS_PENDING
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_STATUS_PENDING", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_STATUS_WORKING
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_STATUS_WORKING", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_TEXT
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_TEXT", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_TITLE_DRYRUN
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_TITLE_DRYRUN", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_TITLE_FAILBACK
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_TITLE_FAILBACK", resourceCulture);
            }
        }

        public static string DR_WIZARD_RECOVERPAGE_TITLE_FAILOVER
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_RECOVERPAGE_TITLE_FAILOVER", resourceCulture);
            }
        }

        /// <summary>
        /// The REPORT keys sit ahead of the REPORTPAGE keys because the underscore after REPORT
        /// orders before the letter P. Position in the class has no effect on behaviour.
        /// </summary>
        public static string DR_WIZARD_REPORT_ACTION_FAILED
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_ACTION_FAILED", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORT_ACTION_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_ACTION_SUCCEEDED", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORT_DR_CLEANUP
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_DR_CLEANUP", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORT_DRYRUN_CLEANUP
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_DRYRUN_CLEANUP", resourceCulture);
            }
        }

        /// <summary>
        /// INTRODUCED_SRS and INTRODUCED_SRS_NONE are two entries. Choosing the _NONE text when a
        /// list is empty is up to the caller; nothing here inspects any list.
        /// </summary>
        public static string DR_WIZARD_REPORT_INTRODUCED_SRS
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_INTRODUCED_SRS", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORT_INTRODUCED_SRS_NONE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_INTRODUCED_SRS_NONE", resourceCulture);
            }
        }

        /// <summary>
        /// PRECHECK_WARNINGS and its _NONE companion follow the same two-entry arrangement as the
        /// SRS pair above.
        /// </summary>
        public static string DR_WIZARD_REPORT_PRECHECK_WARNINGS
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_PRECHECK_WARNINGS", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORT_PRECHECK_WARNINGS_NONE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_PRECHECK_WARNINGS_NONE", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORT_RECOVERY_STARTED
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_RECOVERY_STARTED", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORT_SELECTED_METADATA
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_SELECTED_METADATA", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORT_SELECTED_POWER_STATE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_SELECTED_POWER_STATE", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORT_SELECTED_SRS
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORT_SELECTED_SRS", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORTPAGE_TEXT
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORTPAGE_TEXT", resourceCulture);
            }
        }

        /// <summary>
        /// The REPORTPAGE titles repeat the _DRYRUN, _FAILBACK, _FAILOVER suffix set used on the
        /// recover page, again as three unrelated lookups.
        /// </summary>
        public static string DR_WIZARD_REPORTPAGE_TITLE_DRYRUN
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORTPAGE_TITLE_DRYRUN", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORTPAGE_TITLE_FAILBACK
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORTPAGE_TITLE_FAILBACK", resourceCulture);
            }
        }

        public static string DR_WIZARD_REPORTPAGE_TITLE_FAILOVER
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_REPORTPAGE_TITLE_FAILOVER", resourceCulture);
            }
        }

        /// <summary>
        /// The two STORAGEPAGE descriptions differ by suffix only. SCAN_RESULT_NONE and
        /// SCAN_RESULT_TITLE after them are likewise independent keys.
        /// </summary>
        public static string DR_WIZARD_STORAGEPAGE_DESCRIPTION_FAILBACK
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_STORAGEPAGE_DESCRIPTION_FAILBACK", resourceCulture);
            }
        }

        public static string DR_WIZARD_STORAGEPAGE_DESCRIPTION_FAILOVER
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_STORAGEPAGE_DESCRIPTION_FAILOVER", resourceCulture);
            }
        }

        public static string DR_WIZARD_STORAGEPAGE_SCAN_RESULT_NONE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_STORAGEPAGE_SCAN_RESULT_NONE", resourceCulture);
            }
        }

        public static string DR_WIZARD_STORAGEPAGE_SCAN_RESULT_TITLE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_STORAGEPAGE_SCAN_RESULT_TITLE", resourceCulture);
            }
        }

        public static string DR_WIZARD_STORAGEPAGE_TEXT
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_STORAGEPAGE_TEXT", resourceCulture);
            }
        }

        public static string DR_WIZARD_STORAGEPAGE_TITLE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_STORAGEPAGE_TITLE", resourceCulture);
            }
        }

        public static string DR_WIZARD_VM_CHECK_DESCRIPTION
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_VM_CHECK_DESCRIPTION", resourceCulture);
            }
        }

        public static string DR_WIZARD_WARNING_EXISTING_VM
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_WARNING_EXISTING_VM", resourceCulture);
            }
        }

        public static string DR_WIZARD_WELCOMEPAGE_TEXT
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_WELCOMEPAGE_TEXT", resourceCulture);
            }
        }

        public static string DR_WIZARD_WELCOMEPAGE_TITLE
        {
            get
            {
                return ResourceManager.GetString("DR_WIZARD_WELCOMEPAGE_TITLE", resourceCulture);
            }
        }

        /// <summary>
        /// DRAC_ keys follow every DR_WIZARD_ key because properties are ordered by key with the
        /// underscore ahead of letters. In plain character-code order, DRAC_ would come first
        /// instead.
        /// </summary>
        public static string DRAC_NO_SUPP_PACK
        {
            get
            {
                return ResourceManager.GetString("DRAC_NO_SUPP_PACK", resourceCulture);
            }
        }

        public static string DRAC_POWERON_FAILED
        {
            get
            {
                return ResourceManager.GetString("DRAC_POWERON_FAILED", resourceCulture);
            }
        }

        /// <summary>
        /// DRAG_DROP_LOCAL_CD_LOADED and its _TITLE entry are separate lookups, so a message and
        /// its title can be localized to different lengths independently.
        /// </summary>
        public static string DRAG_DROP_LOCAL_CD_LOADED
        {
            get
            {
                return ResourceManager.GetString("DRAG_DROP_LOCAL_CD_LOADED", resourceCulture);
            }
        }

        public static string DRAG_DROP_LOCAL_CD_LOADED_TITLE
        {
            get
            {
                return ResourceManager.GetString("DRAG_DROP_LOCAL_CD_LOADED_TITLE", resourceCulture);
            }
        }

        public static string DUPLEX
        {
            get
            {
                return ResourceManager.GetString("DUPLEX", resourceCulture);
            }
        }

        public static string DVD_DRIVE
        {
            get
            {
                return ResourceManager.GetString("DVD_DRIVE", resourceCulture);
            }
        }

        /// <summary>
        /// DVD_DRIVE_LABEL_NUMBERED is fetched like any other key. Any formatting applied to the
        /// returned text happens in the caller, not here.
        /// </summary>
        public static string DVD_DRIVE_LABEL_NUMBERED
        {
            get
            {
                return ResourceManager.GetString("DVD_DRIVE_LABEL_NUMBERED", resourceCulture);
            }
        }

        /// <summary>
        /// DYNAMIC_MIN and DYNAMIC_MIN_COLON are distinct entries differing only by suffix. Each
        /// must be present in the resource data; neither is built from the other.
        /// </summary>
        public static string DYNAMIC_MAX
        {
            get
            {
                return ResourceManager.GetString("DYNAMIC_MAX", resourceCulture);
            }
        }

        public static string DYNAMIC_MEMORY_CONTROL
        {
            get
            {
                return ResourceManager.GetString("DYNAMIC_MEMORY_CONTROL", resourceCulture);
            }
        }

        /// <summary>
        /// The WITH_ACCESS_KEY and WITHOUT_ACCESS_KEY variants are two entries. The caller decides
        /// which one a given menu item uses.
        /// </summary>
        public static string DYNAMIC_MENUITEM_WITH_ACCESS_KEY
        {
            get
            {
                return ResourceManager.GetString("DYNAMIC_MENUITEM_WITH_ACCESS_KEY", resourceCulture);
            }
        }

        public static string DYNAMIC_MENUITEM_WITHOUT_ACCESS_KEY
        {
            get
            {
                return ResourceManager.GetString("DYNAMIC_MENUITEM_WITHOUT_ACCESS_KEY", resourceCulture);
            }
        }

        public static string DYNAMIC_MIN
        {
            get
            {
                return ResourceManager.GetString("DYNAMIC_MIN", resourceCulture);
            }
        }

        public static string DYNAMIC_MIN_COLON
        {
            get
            {
                return ResourceManager.GetString("DYNAMIC_MIN_COLON", resourceCulture);
            }
        }

        public static string EDIT
        {
            get
            {
                return ResourceManager.GetString("EDIT", resourceCulture);
            }
        }

        public static string EDIT_DISK
        {
            get
            {
                return ResourceManager.GetString("EDIT_DISK", resourceCulture);
            }
        }

        public static string EDIT_NETWORK_BLURB_PHYSICAL
        {
            get
            {
                return ResourceManager.GetString("EDIT_NETWORK_BLURB_PHYSICAL", resourceCulture);
            }
        }

        public static string EDIT_NETWORK_BLURB_VIRTUAL
        {
            get
            {
                return ResourceManager.GetString("EDIT_NETWORK_BLURB_VIRTUAL", resourceCulture);
            }
        }

        public static string EDIT_SYS_DISK_WARNING
        {
            get
            {
                return ResourceManager.GetString("EDIT_SYS_DISK_WARNING", resourceCulture);
            }
        }

        public static string EDIT_SYS_DISK_WARNING_TITLE
        {
            get
            {
                return ResourceManager.GetString("EDIT_SYS_DISK_WARNING_TITLE", resourceCulture);
            }
        }

        public static string EJECT_BEFORE_VM_START_MESSAGE_BOX
        {
            get
            {
                return ResourceManager.GetString("EJECT_BEFORE_VM_START_MESSAGE_BOX", resourceCulture);
            }
        }

        public static string EJECT_BUTTON_LABEL
        {
            get
            {
                return ResourceManager.GetString("EJECT_BUTTON_LABEL", resourceCulture);
            }
        }

        public static string EJECT_CD
        {
            get
            {
                return ResourceManager.GetString("EJECT_CD", resourceCulture);
            }
        }

        public static string EJECT_YOUR_CD
        {
            get
            {
                return ResourceManager.GetString("EJECT_YOUR_CD", resourceCulture);
            }
        }

        /// <summary>
        /// ELLIPSIS is a resource entry like the rest, so its text can vary by culture rather than
        /// being fixed in code.
        /// </summary>
        public static string ELLIPSIS
        {
            get
            {
                return ResourceManager.GetString("ELLIPSIS", resourceCulture);
            }
        }

        public static string EMAIL_ALERTS
        {
            get
            {
                return ResourceManager.GetString("EMAIL_ALERTS", resourceCulture);
            }
        }

        public static string EMAIL_ALERTS_TITLE
        {
            get
            {
                return ResourceManager.GetString("EMAIL_ALERTS_TITLE", resourceCulture);
            }
        }

        public static string EMAIL_OPTIONS
        {
            get
            {
                return ResourceManager.GetString("EMAIL_OPTIONS", resourceCulture);
            }
        }

        /// <summary>
        /// EMPTY is also fetched from the resource data. Whatever that entry holds is returned
        /// as-is; no literal fallback is supplied here.
        /// </summary>
        public static string EMPTY
        {
            get
            {
                return ResourceManager.GetString("EMPTY", resourceCulture);
            }
        }

        public static string EMPTY_LIST_DISK_SNAPSHOTS
        {
            get
            {
                return ResourceManager.GetString("EMPTY_LIST_DISK_SNAPSHOTS", resourceCulture);
            }
        }

        /// <summary>
        /// ENABLE and ENABLE_PLAIN are separate keys with no shared logic. Each read looks up only
        /// the key named in its own getter.
        /// </summary>
        public static string ENABLE
        {
            get
            {
                return ResourceManager.GetString("ENABLE", resourceCulture);
            }
        }

        public static string ENABLE_CLUSTERING_ON_POOL
        {
            get
            {
                return ResourceManager.GetString("ENABLE_CLUSTERING_ON_POOL", resourceCulture);
            }
        }

        public static string ENABLE_PLAIN
        {
            get
            {
                return ResourceManager.GetString("ENABLE_PLAIN", resourceCulture);
            }
        }

        public static string ENABLE_PVS_READ_CACHING_BUTTON
        {
            get
            {
                return ResourceManager.GetString("ENABLE_PVS_READ_CACHING_BUTTON", resourceCulture);
            }
        }

        public static string ENABLE_PVS_READ_CACHING_MENU
        {
            get
            {
                return ResourceManager.GetString("ENABLE_PVS_READ_CACHING_MENU", resourceCulture);
            }
        }

        /// <summary>
        /// The _MULTIPLE and _SINGLE rubric keys are two entries. Choosing one by item count is
        /// left to callers; this class receives no count.
        /// </summary>
        public static string ENABLE_PVS_READ_CACHING_RUBRIC_MULTIPLE
        {
            get
            {
                return ResourceManager.GetString("ENABLE_PVS_READ_CACHING_RUBRIC_MULTIPLE", resourceCulture);
            }
        }

        public static string ENABLE_PVS_READ_CACHING_RUBRIC_SINGLE
        {
            get
            {
                return ResourceManager.GetString("ENABLE_PVS_READ_CACHING_RUBRIC_SINGLE", resourceCulture);
            }
        }

        public static string ENABLE_WLB_ELLIPSIS
        {
            get
            {
                return ResourceManager.GetString("ENABLE_WLB_ELLIPSIS", resourceCulture);
            }
        }

        /// <summary>
        /// ENABLED comes after ENABLE_WLB_ELLIPSIS because the underscore orders ahead of the
        /// letter D in this block's key ordering.
        /// </summary>
        public static string ENABLED
        {
            get
            {
                return ResourceManager.GetString("ENABLED", resourceCulture);
            }
        }

        public static string ENABLED_CLUSTERING_ON_POOL
        {
            get
            {
                return ResourceManager.GetString("ENABLED_CLUSTERING_ON_POOL", resourceCulture);
            }
        }

        public static string ENABLED_VMSS
        {
            get
            {
                return ResourceManager.GetString("ENABLED_VMSS", resourceCulture);
            }
        }

        /// <summary>
        /// Several ENABLING keys have an _ON companion (AD, HA, WLB). Each of those is a distinct
        /// entry fetched by its own full literal.
        /// </summary>
        public static string ENABLING
        {
            get
            {
                return ResourceManager.GetString("ENABLING", resourceCulture);
            }
        }

        public static string ENABLING_AD
        {
            get
            {
                return ResourceManager.GetString("ENABLING_AD", resourceCulture);
            }
        }

        public static string ENABLING_AD_ON
        {
            get
            {
                return ResourceManager.GetString("ENABLING_AD_ON", resourceCulture);
            }
        }

        public static string ENABLING_CLUSTERING_ON_POOL
        {
            get
            {
                return ResourceManager.GetString("ENABLING_CLUSTERING_ON_POOL", resourceCulture);
            }
        }

        public static string ENABLING_HA
        {
            get
            {
                return ResourceManager.GetString("ENABLING_HA", resourceCulture);
            }
        }

        public static string ENABLING_HA_ON
        {
            get
            {
                return ResourceManager.GetString("ENABLING_HA_ON", resourceCulture);
            }
        }

        public static string ENABLING_VMSS
        {
            get
            {
                return ResourceManager.GetString("ENABLING_VMSS", resourceCulture);
            }
        }

        public static string ENABLING_WLB
        {
            get
            {
                return ResourceManager.GetString("ENABLING_WLB", resourceCulture);
            }
        }

        public static string ENABLING_WLB_ON
        {
            get
            {
                return ResourceManager.GetString("ENABLING_WLB_ON", resourceCulture);
            }
        }

        /// <summary>
        /// ENCRYPTING_FILES, ENDS_WITH and the maintenance-mode keys below share nothing beyond the
        /// lookup pattern. Their grouping comes only from key ordering.
        /// </summary>
        public static string ENCRYPTING_FILES
        {
            get
            {
                return ResourceManager.GetString("ENCRYPTING_FILES", resourceCulture);
            }
        }

        public static string ENDS_WITH
        {
            get
            {
                return ResourceManager.GetString("ENDS_WITH", resourceCulture);
            }
        }

        public static string ENTER_MAINTENANCE_MODE
        {
            get
            {
                return ResourceManager.GetString("ENTER_MAINTENANCE_MODE", resourceCulture);
            }
        }

        public static string ENTER_MAINTENANCE_MODE_CONTEXT_MENU
        {
            get
            {
                return ResourceManager.GetString("ENTER_MAINTENANCE_MODE_CONTEXT_MENU", resourceCulture);
            }
        }

        /// <summary>
        /// The _TT suffix is part of the key literal, and the resource entry must carry that exact
        /// key for the lookup to find it.
        /// </summary>
        public static string ENTER_MASTER_PASSWORD_TO_ACCESS_SETTINGS_TT
        {
            get
            {
                return ResourceManager.GetString("ENTER_MASTER_PASSWORD_TO_ACCESS_SETTINGS_TT", resourceCulture);
            }
        }

        public static string ENTER_VALID_QOS
        {
            get
            {
                return ResourceManager.GetString("ENTER_VALID_QOS", resourceCulture);
            }
        }

        public static string EQUALLOGICS_MEMBERS
        {
            get
            {
                return ResourceManager.GetString("EQUALLOGICS_MEMBERS", resourceCulture);
            }
        }

        /// <summary>
        /// The key literal here matches the property name exactly, and it sorts ahead of ERROR
        /// because the underscore orders before R.
        /// </summary>
        public static string ERRO_IMPORTING_SERVER_LIST
        {
            get
            {
                return ResourceManager.GetString("ERRO_IMPORTING_SERVER_LIST", resourceCulture);
            }
        }

        public static string ERROR
        {
            get
            {
                return ResourceManager.GetString("ERROR", resourceCulture);
            }
        }

        /// <summary>
        /// From here, ERROR_ keys come mostly in _MESSAGE and _TITLE pairs. Each half is looked up
        /// separately, so a caller showing both performs two lookups.
        /// </summary>
        public static string ERROR_ACTIVATING_VDIS_MESSAGE
        {
            get
            {
                return ResourceManager.GetString("ERROR_ACTIVATING_VDIS_MESSAGE", resourceCulture);
            }
        }

        public static string ERROR_ACTIVATING_VDIS_TITLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_ACTIVATING_VDIS_TITLE", resourceCulture);
            }
        }

        public static string ERROR_AUTHENTICATION
        {
            get
            {
                return ResourceManager.GetString("ERROR_AUTHENTICATION", resourceCulture);
            }
        }

        public static string ERROR_CONNECTING_BLURB
        {
            get
            {
                return ResourceManager.GetString("ERROR_CONNECTING_BLURB", resourceCulture);
            }
        }

        public static string ERROR_DEACTIVATING_MULTIPLE_VDIS_MESSAGE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DEACTIVATING_MULTIPLE_VDIS_MESSAGE", resourceCulture);
            }
        }

        public static string ERROR_DEACTIVATING_MULTIPLE_VDIS_TITLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DEACTIVATING_MULTIPLE_VDIS_TITLE", resourceCulture);
            }
        }

        public static string ERROR_DESTINATION_DIR_NON_EXIST
        {
            get
            {
                return ResourceManager.GetString("ERROR_DESTINATION_DIR_NON_EXIST", resourceCulture);
            }
        }

        public static string ERROR_DESTROYING_STORAGE_ITEMS_MESSAGE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DESTROYING_STORAGE_ITEMS_MESSAGE", resourceCulture);
            }
        }

        public static string ERROR_DESTROYING_STORAGE_ITEMS_TITLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DESTROYING_STORAGE_ITEMS_TITLE", resourceCulture);
            }
        }

        public static string ERROR_DETACHING_VDIS_MESSAGE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DETACHING_VDIS_MESSAGE", resourceCulture);
            }
        }

        public static string ERROR_DETACHING_VDIS_TITLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DETACHING_VDIS_TITLE", resourceCulture);
            }
        }

        /// <summary>
        /// The ERROR_DIALOG_ keys pair _TEXT with _TITLE in the same two-lookup arrangement.
        /// DELETE_VM_OR_TEMPLATE sorts between DELETE_TEMPLATE and DELETE_VM under the ordering
        /// used throughout.
        /// </summary>
        public static string ERROR_DIALOG_ADD_TO_POOL_TEXT
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_ADD_TO_POOL_TEXT", resourceCulture);
            }
        }

        public static string ERROR_DIALOG_ADD_TO_POOL_TITLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_ADD_TO_POOL_TITLE", resourceCulture);
            }
        }

        public static string ERROR_DIALOG_DELETE_TEMPLATE_TEXT
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_DELETE_TEMPLATE_TEXT", resourceCulture);
            }
        }

        public static string ERROR_DIALOG_DELETE_TEMPLATE_TITLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_DELETE_TEMPLATE_TITLE", resourceCulture);
            }
        }

        public static string ERROR_DIALOG_DELETE_VM_OR_TEMPLATE_TEXT
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_DELETE_VM_OR_TEMPLATE_TEXT", resourceCulture);
            }
        }

        public static string ERROR_DIALOG_DELETE_VM_OR_TEMPLATE_TITLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_DELETE_VM_OR_TEMPLATE_TITLE", resourceCulture);
            }
        }

        public static string ERROR_DIALOG_DELETE_VM_TEXT
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_DELETE_VM_TEXT", resourceCulture);
            }
        }

        public static string ERROR_DIALOG_DELETE_VM_TITLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_DELETE_VM_TITLE", resourceCulture);
            }
        }

        /// <summary>
        /// DESTROY_SR_TEXT and DESTROY_SR_TITLE close this block. Adding further keys after them
        /// keeps the ordering only if each new key sorts after ERROR_DIALOG_DESTROY_SR_TITLE.
        /// </summary>
        public static string ERROR_DIALOG_DESTROY_SR_TEXT
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_DESTROY_SR_TEXT", resourceCulture);
            }
        }

        public static string ERROR_DIALOG_DESTROY_SR_TITLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIALOG_DESTROY_SR_TITLE", resourceCulture);
            }
        }
    }
}
