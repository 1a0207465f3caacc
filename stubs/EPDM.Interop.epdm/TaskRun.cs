// Stand-in for the vault client API: what a task add-in hands the task host: the pages of a task's
// setup, of its launch and of its details (kept for the host to show), and the task's menu commands.
namespace EPDM.Interop.epdm
{
    public partial interface IEdmTaskProperties
    {
        void SetSetupPages(EdmTaskSetupPage[] ppoPages);
        void SetMenuCmds(EdmTaskMenuCmd[] ppoCmds);
    }

    public partial interface IEdmTaskInstance
    {
        /// <summary>The pages the host shows at launch, or for the details of a run.</summary>
        void SetSetupPages(EdmTaskSetupPage[] ppoPages);
    }

    public partial class EdmTaskProperties
    {
        public EdmTaskSetupPage[] Pages { get; private set; } = new EdmTaskSetupPage[0];
        public EdmTaskMenuCmd[] MenuCmds { get; private set; } = new EdmTaskMenuCmd[0];

        public void SetSetupPages(EdmTaskSetupPage[] ppoPages) => Pages = ppoPages ?? new EdmTaskSetupPage[0];

        public void SetMenuCmds(EdmTaskMenuCmd[] ppoCmds) => MenuCmds = ppoCmds ?? new EdmTaskMenuCmd[0];
    }

    public partial class EdmTaskInstance
    {
        public EdmTaskSetupPage[] Pages { get; private set; } = new EdmTaskSetupPage[0];

        public void SetSetupPages(EdmTaskSetupPage[] ppoPages) => Pages = ppoPages ?? new EdmTaskSetupPage[0];
    }
}
