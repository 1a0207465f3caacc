namespace SolidWorks.Interop.swdocumentmgr
{
}
