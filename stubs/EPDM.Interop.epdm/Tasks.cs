// Stand-in for the vault client API: task properties (what a task's setup pages store) and task
// instances (one launch of a task: its values start as a copy of the task's properties; the run
// reports its status and progress there). Both are kept in the vault's data file (see VaultData.cs),
// in the maps "task:<task name>" and "taskinstance:<instance GUID>", each value with its type.
using System;
using System.Globalization;

namespace EPDM.Interop.epdm
{
    public partial interface IEdmTaskProperties
    {
        /// <summary>The value stored under that name (a bool, int, double or string), null when none is.</summary>
        object GetValEx(string bsValName);
        void SetValEx(string bsValName, object poValue);
    }

    public partial interface IEdmTaskInstance
    {
        string InstanceGUID { get; }
        string TaskName { get; }
        object GetValEx(string bsValName);
        void SetValEx(string bsValName, object poValue);
        void SetStatus(EdmTaskStatus eStatus, string bsMessage = "");
        void SetProgressRange(int lMax, int lPos, string bsText = "");
        void SetProgressPos(int lPos, string bsText = "");
    }

    internal sealed partial class VaultData
    {
        /// <summary>A value of a task map, kept as text with its type: "b:True", "i:3", "d:2.5", "s:text".</summary>
        internal object GetTaskValue(string map, string name)
        {
            string text;
            if (!Map(map, true).TryGetValue(name, out text) || text.Length < 2)
                return null;
            string value = text.Substring(2);
            switch (text[0])
            {
                case 'b': return bool.Parse(value);
                case 'i': return int.Parse(value, CultureInfo.InvariantCulture);
                case 'd': return double.Parse(value, CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        internal void SetTaskValue(string map, string name, object value)
        {
            string text = value is bool ? "b:" + value
                : value is int || value is Enum ? "i:" + Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture)
                : value is double ? "d:" + ((double)value).ToString("R", CultureInfo.InvariantCulture)
                : "s:" + Convert.ToString(value, CultureInfo.InvariantCulture);
            Map(map, true)[name] = text;
            Save();
        }
    }

    /// <summary>The stored settings of the task of that name (what the host hands the setup pages).</summary>
    public partial class EdmTaskProperties : IEdmTaskProperties
    {
        private readonly EdmVault5 vault;

        public EdmTaskProperties(EdmVault5 vault, string taskName)
        {
            this.vault = vault;
            TaskName = taskName;
        }

        public string TaskName { get; }

        public object GetValEx(string bsValName) => vault.Data.GetTaskValue("task:" + TaskName, bsValName);

        public void SetValEx(string bsValName, object poValue) => vault.Data.SetTaskValue("task:" + TaskName, bsValName, poValue);
    }

    /// <summary>A new launch of the task of that name, with a copy of the task's values.</summary>
    public partial class EdmTaskInstance : IEdmTaskInstance
    {
        private readonly EdmVault5 vault;

        public EdmTaskInstance(EdmVault5 vault, string taskName)
        {
            this.vault = vault;
            TaskName = taskName;
            InstanceGUID = Guid.NewGuid().ToString("B").ToUpperInvariant();
            foreach (var value in vault.Data.Map("task:" + taskName, true))
                vault.Data.Map(MapName, true)[value.Key] = value.Value;
            SetStatus(EdmTaskStatus.EdmTaskStat_Starting);
        }

        private string MapName => "taskinstance:" + InstanceGUID;
        public string InstanceGUID { get; }
        public string TaskName { get; }
        public EdmTaskStatus Status => (EdmTaskStatus)(int)GetValEx("@status");
        public string StatusMessage => (string)GetValEx("@message");
        public int ProgressMax => (int?)GetValEx("@progressMax") ?? 0;
        public int ProgressPos => (int?)GetValEx("@progressPos") ?? 0;

        public object GetValEx(string bsValName) => vault.Data.GetTaskValue(MapName, bsValName);

        public void SetValEx(string bsValName, object poValue) => vault.Data.SetTaskValue(MapName, bsValName, poValue);

        public void SetStatus(EdmTaskStatus eStatus, string bsMessage = "")
        {
            SetValEx("@status", eStatus);
            SetValEx("@message", bsMessage ?? "");
        }

        public void SetProgressRange(int lMax, int lPos, string bsText = "")
        {
            SetValEx("@progressMax", lMax);
            SetProgressPos(lPos, bsText);
        }

        public void SetProgressPos(int lPos, string bsText = "")
        {
            SetValEx("@progressPos", lPos);
            SetValEx("@progressText", bsText ?? "");
        }
    }
}
