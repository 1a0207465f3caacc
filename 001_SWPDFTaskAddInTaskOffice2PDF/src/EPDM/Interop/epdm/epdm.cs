/*
 * Declares the managed shapes of the COM structs, enums and interfaces exchanged with the host
 * that loads the add-in. Each struct and enum carries TypeIdentifier with one shared scope GUID
 * and its own name, and each interface carries it bare beside its Guid. The runtime can then treat
 * these as equivalent to identically identified types in another assembly, so names, field order
 * and numeric values must stay as declared. Structs use sequential layout, so the marshaler copies
 * fields in declared order, with strings as BSTRs and object fields as IDispatch, IUnknown,
 * interface pointers or VARIANTs as marked. An add-in implements IEdmAddIn5: the host fills
 * EdmAddInInfo through GetAddInInfo and passes each event to OnCmd as an EdmCmd plus an EdmCmdData
 * array.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EPDM.Interop.epdm
{
	/// <summary>
	/// Filled in by the add-in during GetAddInInfo and copied back because the parameter is ref.
	/// Pack = 4 caps field alignment at 4 bytes.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmAddInInfo")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmAddInInfo
	{
		[MarshalAs(UnmanagedType.BStr)]
		public string mbsAddInName;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsCompany;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsDescription;

		public int mlAddInVersion;

		public int mlRequiredVersionMajor;

		public int mlRequiredVersionMinor;
	}
	/// <summary>
	/// Four ints with no padding, 16 bytes in all.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmBatchError2")]
	[Guid("413146C4-C3C7-4730-ABFF-354FB15768F4")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmBatchError2
	{
		public int mlFileID;

		public int mlFolderID;

		public int mlVariableID;

		public int mlErrorCode;
	}
	/// <summary>
	/// Values run consecutively from EdmCmd_Menu = 1, so EdmCmd_TaskRun is 43 and
	/// EdmCmd_PostBrowseFolder is 60. Inserting or reordering a member shifts every later value.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmCmdType")]
	public enum EdmCmdType
	{
		EdmCmd_Menu = 1,
		EdmCmd_SerialNo,
		EdmCmd_PreLock,
		EdmCmd_PostLock,
		EdmCmd_PreUnlock,
		EdmCmd_PostUnlock,
		EdmCmd_PreUndoLock,
		EdmCmd_PostUndoLock,
		EdmCmd_PreState,
		EdmCmd_PostState,
		EdmCmd_PreAdd,
		EdmCmd_PostAdd,
		EdmCmd_PreDelete,
		EdmCmd_PostDelete,
		EdmCmd_PreRename,
		EdmCmd_PostRename,
		EdmCmd_PreShare,
		EdmCmd_PostShare,
		EdmCmd_PreCopy,
		EdmCmd_PostCopy,
		EdmCmd_PreMove,
		EdmCmd_PostMove,
		EdmCmd_InstallAddIn,
		EdmCmd_UninstallAddIn,
		EdmCmd_PreGet,
		EdmCmd_PostGet,
		EdmCmd_PreAddFolder,
		EdmCmd_PostAddFolder,
		EdmCmd_PreDeleteFolder,
		EdmCmd_PostDeleteFolder,
		EdmCmd_PreRenameFolder,
		EdmCmd_PostRenameFolder,
		EdmCmd_PreMoveFolder,
		EdmCmd_PostMoveFolder,
		EdmCmd_PreCopyFolder,
		EdmCmd_PostCopyFolder,
		EdmCmd_CardButton,
		EdmCmd_CardInput,
		EdmCmd_CardListSrc,
		EdmCmd_TaskSetup,
		EdmCmd_TaskSetupButton,
		EdmCmd_TaskDetails,
		EdmCmd_TaskRun,
		EdmCmd_TaskLaunch,
		EdmCmd_TaskLaunchButton,
		EdmCmd_PreLabel,
		EdmCmd_PostLabel,
		EdmCmd_PreLabelDelete,
		EdmCmd_PostLabelDelete,
		EdmCmd_PreLabelModify,
		EdmCmd_PostLabelModify,
		EdmCmd_PreLabelAddItem,
		EdmCmd_PostLabelAddItem,
		EdmCmd_PreExploreInit,
		EdmCmd_SelectItem,
		EdmCmd_DeSelectItem,
		EdmCmd_ActivateAPITab,
		EdmCmd_UserTabDelete,
		EdmCmd_PreBrowseFolder,
		EdmCmd_PostBrowseFolder
	}
	/// <summary>
	/// Pack = 4 keeps pointers at 4-byte alignment. In a 64-bit process the four ints fill bytes 0
	/// to 15, mpoVault sits at 16, mbsComment at 24 and mlEdmRefreshFlags at 32. mpoExtra then
	/// lands at 36 rather than 40, and the two shorts end the struct at 48 bytes.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmCmd")]
	[Guid("89DCC62D-11E8-46FA-9717-E9C72D990101")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmCmd
	{
		public EdmCmdType meCmdType;

		/// <summary>
		/// A window handle carried as a 32-bit int.
		/// </summary>
		public int mlParentWnd;

		public int mlCurrentFolderID;

		public int mlCmdID;

		[MarshalAs(UnmanagedType.IDispatch)]
		public object mpoVault;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsComment;

		public int mlEdmRefreshFlags;

		[MarshalAs(UnmanagedType.IDispatch)]
		public object mpoExtra;

		/// <summary>
		/// OnCmd takes EdmCmd by ref with In and Out, so values written to these 16-bit fields are
		/// copied back to the caller.
		/// </summary>
		public short mbSilentMode;

		public short mbCancel;
	}
	/// <summary>
	/// Untyped slots: four object IDs, three strings, three ints and one IDispatch. The struct
	/// itself gives them no fixed meaning.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmCmdData")]
	[Guid("1BA982EE-D893-4E4B-BA85-FBB8E4414F54")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmCmdData
	{
		public int mlObjectID1;

		public int mlObjectID2;

		public int mlObjectID3;

		public int mlObjectID4;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsStrData1;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsStrData2;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsStrData3;

		public int mlLongData1;

		public int mlLongData2;

		public int mlLongData3;

		[MarshalAs(UnmanagedType.IDispatch)]
		public object mpoExtra;
	}
	/// <summary>
	/// mpoObject is marshaled as an IEdmObject5 interface pointer, not as IDispatch like the object
	/// fields of EdmCmd.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmFileInfo")]
	[Guid("2BE8B615-2370-49B3-A7C1-FEEACEDC0822")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmFileInfo
	{
		public int mlArg;

		public int mlFileID;

		public int mlFolderID;

		public int mhResult;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsPath;

		[MarshalAs(UnmanagedType.Interface)]
		public IEdmObject5 mpoObject;
	}
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmFolderInfo")]
	[Guid("240A1627-5F5F-4E39-801C-3CE48AFF04BC")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmFolderInfo
	{
		public int mlFolderID;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsPath;

		public int mlParam;

		public int mlEdmFolderInfoFlags;

		[MarshalAs(UnmanagedType.Interface)]
		public IEdmFolder6 mpoFolder;
	}
	/// <summary>
	/// Numbering starts at 1, so the default value 0 has no name.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmGetConfirmReason")]
	public enum EdmGetConfirmReason
	{
		Egcr_Locked = 1,
		Egcr_UnlockedWritable
	}
	/// <summary>
	/// Numbering starts at 0, so a default-initialized value reads as Egom_Undefined.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmGetOpMsg")]
	public enum EdmGetOpMsg
	{
		Egom_Undefined,
		Egom_LockNotificationsError,
		Egom_UndoLockAfterErrorFailed,
		Egom_ErrorRunningPostAddins
	}
	/// <summary>
	/// Runs from EdmMbr_OK = 1 to EdmMbr_NoAll = 10, and 0 has no name.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmMBoxResult")]
	public enum EdmMBoxResult
	{
		EdmMbr_OK = 1,
		EdmMbr_Cancel,
		EdmMbr_Abort,
		EdmMbr_Retry,
		EdmMbr_Ignore,
		EdmMbr_Yes,
		EdmMbr_No,
		EdmMbr_OkAll,
		EdmMbr_YesAll,
		EdmMbr_NoAll
	}
	/// <summary>
	/// Button choices use 0 to 5 and icons use 32, 48 and 64, so one of each can be combined
	/// numerically. For example, EdmMbt_YesNo | EdmMbt_Icon_Question is 4 | 32 = 36.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmMBoxType")]
	public enum EdmMBoxType
	{
		EdmMbt_OKOnly = 0,
		EdmMbt_OKCancel = 1,
		EdmMbt_AbortRetryIgnore = 2,
		EdmMbt_YesNoCancel = 3,
		EdmMbt_YesNo = 4,
		EdmMbt_RetryCancel = 5,
		EdmMbt_Icon_Question = 32,
		EdmMbt_Icon_Warning = 48,
		EdmMbt_Icon_Information = 64
	}
	/// <summary>
	/// Numbering runs from EdmObject_Invalid = 0 to EdmObject_ItemRootFolder = 18, so a default
	/// value reads as Invalid.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmObjectType")]
	public enum EdmObjectType
	{
		EdmObject_Invalid,
		EdmObject_File,
		EdmObject_Folder,
		EdmObject_State,
		EdmObject_Transition,
		EdmObject_Card,
		EdmObject_CardControl,
		EdmObject_User,
		EdmObject_UserGroup,
		EdmObject_Variable,
		EdmObject_Attribute,
		EdmObject_Label,
		EdmObject_Dictionary,
		EdmObject_Workflow,
		EdmObject_Category,
		EdmObject_BOM,
		EdmObject_Item,
		EdmObject_ItemFolder,
		EdmObject_ItemRootFolder
	}
	/// <summary>
	/// moObjectID is marshaled as a VARIANT, which needs 8-byte alignment, so this struct uses Pack
	/// = 8. The 4-byte meType is followed by 4 bytes of padding, placing the VARIANT at offset 8.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmObjectInfo")]
	[Guid("A2E44493-DE93-43DB-9229-10D941759419")]
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct EdmObjectInfo
	{
		public EdmObjectType meType;

		[MarshalAs(UnmanagedType.Struct)]
		public object moObjectID;

		[MarshalAs(UnmanagedType.Interface)]
		public IEdmObject5 mpoObject;

		public int mhResult;
	}
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmProgressType")]
	public enum EdmProgressType
	{
		Ept_Operation = 1,
		Ept_FileTransfer,
		Ept_UpdateReference
	}
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmSelItem")]
	[Guid("0A070DB3-7C88-4355-9E39-DDDEE6CDFFB2")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmSelItem
	{
		public int mlDocID;

		public int mlProjID;
	}
	/// <summary>
	/// Extends the two-int ID pair of EdmSelItem with an object type and a version: four 4-byte
	/// fields, 16 bytes in all.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmSelItem2")]
	[Guid("5713CEEC-DDF1-4E91-9145-B28AD2F28C42")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmSelItem2
	{
		public int mlID;

		public EdmObjectType meType;

		public int mlParentID;

		public int mlVersion;
	}
	/// <summary>
	/// Ints and BSTRs alternate. Under Pack = 4 each BSTR pointer follows directly after the
	/// preceding int.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmTaskMenuCmd")]
	[Guid("37CE7023-0E97-4A19-A10F-CD633505F400")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmTaskMenuCmd
	{
		public int mlCmdID;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsMenuString;

		public int mlEdmMenuFlags;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsStatusBarHelp;
	}
	/// <summary>
	/// mpoPageImpl is passed as a bare IUnknown pointer, and the page's window handle as a 32-bit
	/// int.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmTaskSetupPage")]
	[Guid("7AAC7745-510C-4245-992E-B59E2E2DA5EF")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmTaskSetupPage
	{
		[MarshalAs(UnmanagedType.BStr)]
		public string mbsPageName;

		public int mlPageHwnd;

		[MarshalAs(UnmanagedType.IUnknown)]
		public object mpoPageImpl;
	}
	/// <summary>
	/// Values run from 2 to 11, so 0 and 1 have no name.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmTaskStatus")]
	public enum EdmTaskStatus
	{
		EdmTaskStat_Starting = 2,
		EdmTaskStat_Running,
		EdmTaskStat_Retrying,
		EdmTaskStat_Suspended,
		EdmTaskStat_CancelPending,
		EdmTaskStat_DoneOK,
		EdmTaskStat_DoneCancelled,
		EdmTaskStat_DoneFailed,
		EdmTaskStat_SuspensionPending,
		EdmTaskStat_ResumePending
	}
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmUnlockErrInfo")]
	[Guid("9168E7AA-1C41-4EB8-BB00-7990E7FFED33")]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct EdmUnlockErrInfo
	{
		public int mlDocID;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsConfigName;

		public int mlVarID;

		[MarshalAs(UnmanagedType.BStr)]
		public string mbsVarName;
	}
	/// <summary>
	/// EdmUnlockEvent, EdmUnlockEventMsg and EdmUnlockOpMsg all number from 1.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmUnlockEvent")]
	public enum EdmUnlockEvent
	{
		Euev_ReadingFileRefs = 1,
		Euev_UnlockFile,
		Euev_CompressingTree
	}
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmUnlockEventMsg")]
	public enum EdmUnlockEventMsg
	{
		Euev_ReadingDbFileInfo = 1
	}
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmUnlockOpMsg")]
	public enum EdmUnlockOpMsg
	{
		Euom_DuplicateUniqueVar = 1,
		Euom_MissingMandatoryVar,
		Euom_UnknownFileFormat,
		Euom_UndoLockModified,
		Euom_AdminUndoLock,
		Euom_LocalFileNotFound,
		Euom_LocalFileShareError,
		Euom_AdminUnlock,
		Euom_CircularReference,
		Euom_DocumentDoesNotMeetConditionsInAnyWorkflow,
		Euom_DocumentDoesNotMeetConditionsInAnyCategory
	}
	/// <summary>
	/// The values are not contiguous: Euor_Error is -1, Euor_OK 0 and Euor_Cancel 1, then
	/// Euor_ClearVar 10, Euor_SkipFile 11 and Euor_Retry 12.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmUnlockOpReply")]
	public enum EdmUnlockOpReply
	{
		Euor_Error = -1,
		Euor_OK,
		Euor_Cancel,
		Euor_ClearVar = 10,
		Euor_SkipFile,
		Euor_Retry
	}
	/// <summary>
	/// EdmUtil_UpdateReferences is 27 and EdmUtil_FindUser is set explicitly to 29, so 28 has no
	/// name and EdmUtil_TaskMgr follows as 30.
	/// </summary>
	[TypeIdentifier("5FA2C692-8393-4F31-9BDB-05E6F807D0D3", "EPDM.Interop.epdm.EdmUtility")]
	public enum EdmUtility
	{
		EdmUtil_Search = 1,
		EdmUtil_BatchUpdate,
		EdmUtil_UserMgr,
		EdmUtil_WorkflowMgr,
		EdmUtil_CategoryMgr,
		EdmUtil_BatchUnlock,
		EdmUtil_BatchLinkConvert,
		EdmUtil_AddCustomRefs,
		EdmUtil_VariableMgr,
		EdmUtil_TemplateMgr,
		EdmUtil_SerNoGen,
		EdmUtil_BatchGet,
		EdmUtil_BatchList,
		EdmUtil_BatchAddFolders,
		EdmUtil_RawReferenceMgr,
		EdmUtil_BatchAdd,
		EdmUtil_History,
		EdmUtil_RevisionMgr,
		EdmUtil_ClearLocalCache,
		EdmUtil_BatchDelete,
		EdmUtil_HistoryUpdate,
		EdmUtil_BatchChangeState,
		EdmUtil_BatchItemGeneration,
		EdmUtil_BomMgr,
		EdmUtil_BatchItemReferenceUpdate,
		EdmUtil_BatchRefVars,
		EdmUtil_UpdateReferences,
		EdmUtil_FindUser = 29,
		EdmUtil_TaskMgr
	}
	/// <summary>
	/// With no InterfaceType attribute the interface defaults to dual. Its methods map to vtable
	/// slots in declared order, so they must not be reordered. InternalCall marks methods that have
	/// no managed body.
	/// </summary>
	[ComImport]
	[Guid("B8D54161-383C-4604-A192-AE3E7D4F063C")]
	[TypeIdentifier]
	public interface IEdmAddCustomRefs
	{
		/// <summary>
		/// The string array is passed by ref, so COM interop marshals it as a SAFEARRAY of BSTRs by
		/// default.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AddReferencesPath([In] int lRootFile, [In] ref string[] ppoReferences);

		[MethodImpl(MethodImplOptions.InternalCall)]
		bool CreateTree([In] int lEdmCreateReferenceFlags);

		[MethodImpl(MethodImplOptions.InternalCall)]
		bool CreateReferences();
	}
	/// <summary>
	/// InterfaceIsIUnknown makes this a vtable-only interface: GetAddInInfo and OnCmd follow the
	/// three IUnknown slots in that order.
	/// </summary>
	[ComImport]
	[TypeIdentifier]
	[Guid("4A43AC24-4555-47BC-8011-382F84B1D224")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEdmAddIn5
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetAddInInfo([In][Out] ref EdmAddInInfo poInfo, [In][MarshalAs(UnmanagedType.Interface)] IEdmVault5 poVault, [In][MarshalAs(UnmanagedType.Interface)] IEdmCmdMgr5 poCmdMgr);

		/// <summary>
		/// Both parameters are by ref with In and Out, so changes to the command and to the data
		/// array flow back to the host after the call.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnCmd([In][Out] ref EdmCmd poCmd, [In][Out] ref EdmCmdData[] ppoData);
	}
}
