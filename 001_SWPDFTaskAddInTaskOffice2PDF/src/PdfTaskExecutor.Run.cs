/*
 * Carries out one run of the task on the files the vault passes in. Run collects the selected
 * files into EdmTaskFileInfo records and converts them one by one in a temp folder named after the
 * instance GUID. Only after the loop does it hand the whole list to AddFiles, store the successful
 * records as XML in the instance, remove the temp PDFs and set the status. Each conversion fills a
 * VB script from the task's options, and RunScript compiles and executes it; a file counts as
 * converted only when its expected temp PDF exists afterwards. SaveLogsToVault and
 * SetFileAttributes work on the same record list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using EPDM.Interop.epdm;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.VisualBasic;
using SWPDFTaskAddIn.Task.Office2PDF.Model;
using SWPDFTaskAddIn.Task.Office2PDF.Properties;
using SWPDFTaskAddIn.Task.Office2PDF.Util;

namespace SWPDFTaskAddIn.Task.Office2PDF
{
    partial class PdfTaskExecutor
    {
        internal PdfTaskExecutor(IEdmVault11 vault, IEdmTaskInstance instance)
        {
            vault_ = vault;
            this.instance = instance;
        }

        /// <summary>
        /// Converts each file the task was launched on: its script, filled from the task's options, is
        /// compiled and run; the PDFs go into the vault and their list into the task instance. A file
        /// that fails is logged and the run goes on; the run then reports that it failed.
        /// </summary>
        internal void Run(ref EdmCmd poCmd, EdmCmdData[] ppoData)
        {
            Logger.LogMsg("Task run " + instance.InstanceGUID, Logger.LogLevel.Info);
            // One folder per instance, e.g. %TEMP%\SWPDFTaskAddIn\<instance GUID>, so runs of
            // different instances do not share temp PDFs, scripts or logs.
            string tempFolder = Path.Combine(Path.GetTempPath(), "SWPDFTaskAddIn", instance.InstanceGUID.ToString());
            Directory.CreateDirectory(tempFolder);

            List<EdmTaskFileInfo> files = new List<EdmTaskFileInfo>();
            // A null data array gives an empty run: a progress range of 0 and, with no failures, a
            // DoneOK status.
            foreach (EdmCmdData data in ppoData ?? new EdmCmdData[0])
            {
                EdmCmdTaskRun item = new EdmCmdTaskRun(data.mlObjectID1, data.mlObjectID2, data.mbsStrData1, data.mbsStrData2, data.mlLongData1);
                IEdmFile5 file = (IEdmFile5)vault_.GetObject(EdmObjectType.EdmObject_File, item.FileID);
                // Files the vault does not return and files with an excluded extension are dropped
                // before the progress range is set, so the range counts only files that are
                // converted.
                if (file == null || EdmTaskFileInfo.excludeExtensions.Contains(Path.GetExtension(file.Name).ToLower()))
                    continue;
                files.Add(new EdmTaskFileInfo
                {
                    SourceFileID = item.FileID,
                    SourceParentFolderID = item.ParentFolderID,
                    SourceFilePath = file.GetLocalPath(item.ParentFolderID),
                    FileVersion = file.CurrentVersion.ToString(),
                });
            }
            instance.SetProgressRange(files.Count, 0, "");
            GetLatestVersions(poCmd, files);

            string outputPath = Convert.ToString(instance.GetValEx("Office2PDF_OutputPath"));
            string secOutputPath = Convert.ToString(instance.GetValEx("Office2PDF_SecOutputPath"));
            object asBuilt = instance.GetValEx("Office2PDF_Ver_AsBuilt");
            for (int i = 0; i < files.Count; i++)
            {
                EdmTaskFileInfo info = files[i];
                try
                {
                    Logger.LogMsg("Converting " + info.SourceFilePath, Logger.LogLevel.Info);
                    bool dwg = EdmTaskFileInfo.DwgDxfExtensions.Contains(Path.GetExtension(info.SourceFileName).ToLower());
                    Constants.ScriptType type = dwg ? Constants.ScriptType.DWGDXFToPDF : Constants.ScriptType.Office2PDF;
                    // References are gathered only for DWG/DXF files; an unset as-built option
                    // counts as true.
                    if (dwg)
                        GetSourceReferences(info, !(asBuilt is bool) || (bool)asBuilt);
                    info.OutputFilePath = ParseOutputPath(info.SourceFileID, info.SourceParentFolderID, type, outputPath);
                    // Temp names carry the file ID so two sources with the same name do not
                    // collide: ID 42 and Plan.dwg give 42_Plan.pdf, and 42_sec_Plan.pdf for the
                    // second path.
                    info.TempOutputFilePath = Path.Combine(tempFolder, info.SourceFileID + "_" + Path.GetFileNameWithoutExtension(info.SourceFileName) + ".pdf");
                    // An empty second path leaves the secondary paths of this file unset.
                    if (!string.IsNullOrEmpty(secOutputPath))
                    {
                        info.SecOutputFilePath = ParseOutputPath(info.SourceFileID, info.SourceParentFolderID, type, secOutputPath);
                        info.TempSecOutputFilePath = Path.Combine(tempFolder, info.SourceFileID + "_sec_" + Path.GetFileNameWithoutExtension(info.SourceFileName) + ".pdf");
                    }
                    string script;
                    // DWG/DXF files use their own script, a file whose type GetFileType cannot
                    // place gets the general script, and the rest get the office script filled
                    // from the options.
                    if (dwg)
                        script = ParseDWGScript(instance, Resources.DWGDXFToPDFScript, info);
                    else if (info.GetFileType() == EdmTaskFileInfo.FileType.Unknown)
                        script = Resources.GeneralScript;
                    else
                        script = ParseMSOfficeScript(instance, Resources.OfficeToPDFScript, info);
                    // Each file compiles to its own library, named by its file ID in the temp
                    // folder.
                    RunScript(ParseScript(script, info), Path.Combine(tempFolder, info.SourceFileID + "_script.dll"));
                    // Success is judged by the temp PDF being there, not by the script finishing;
                    // a script that runs but writes nothing fails the file.
                    info.success = File.Exists(info.TempOutputFilePath);
                    info.errorMsg = info.success ? null : "The script made no PDF.";
                }
                catch (Exception ex)
                {
                    // Any failure of this file, compile errors included, is recorded on its record
                    // and the loop goes on to the next file.
                    info.success = false;
                    info.errorMsg = ex.Message;
                }
                if (!info.success)
                    Logger.LogMsg(string.Format("Conversion of {0} failed: {1}", info.SourceFilePath, info.errorMsg), Logger.LogLevel.Error);
                // Progress advances for failed files too, so it ends at the file count.
                instance.SetProgressPos(i + 1, info.SourceFileName);
            }

            // AddFiles gets all records, failed ones included, before the temp PDFs are deleted.
            AddFiles(instance, false, ref files);
            // Only converted files are listed in the instance.
            instance.SetValEx("Office2PDF_Outputlist", XML.SerializeObject(files.Where(f => f.success).ToList()));
            DeleteTempPDFs(files);
            List<EdmTaskFileInfo> failed = files.Where(f => !f.success).ToList();
            // One failed file is enough for DoneFailed; its message holds one line per failed
            // file, e.g. Plan.dwg: The script made no PDF.
            if (failed.Count == 0)
                instance.SetStatus(EdmTaskStatus.EdmTaskStat_DoneOK);
            else
                instance.SetStatus(EdmTaskStatus.EdmTaskStat_DoneFailed, string.Join(Environment.NewLine, failed.Select(f => f.SourceFileName + ": " + f.errorMsg)));
            HandleLog(files);
        }

        /// <summary>
        /// Compiles the filled VB script into a library at dllPath and runs its modules' Main. The
        /// script finds the office program by its ProgId through CreateObject.
        /// </summary>
        private static void RunScript(string script, string dllPath)
        {
            // The compiled script can use only these four assemblies: the core library, System,
            // LINQ and the VB runtime.
            MetadataReference[] references = new[]
            {
                typeof(object).Assembly,
                typeof(Uri).Assembly,
                typeof(Enumerable).Assembly,
                Assembly.Load("Microsoft.VisualBasic, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"),
            }.Select(a => (MetadataReference)MetadataReference.CreateFromFile(a.Location)).ToArray();
            // A new GUID in each assembly name keeps two compilations from sharing one identity,
            // so loading a later script does not bind to an earlier one; Option Strict Off lets
            // the script make late-bound calls on the objects it creates.
            VisualBasicCompilation compilation = VisualBasicCompilation.Create(
                Path.GetFileNameWithoutExtension(dllPath) + "_" + Guid.NewGuid().ToString("N"),
                new[] { VisualBasicSyntaxTree.ParseText(script) },
                references,
                new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optionStrict: OptionStrict.Off));
            // The library is written to disk at dllPath and loaded from there below.
            EmitResult result = compilation.Emit(dllPath);
            // Only error diagnostics are reported, joined by "; "; warnings do not stop the run.
            if (!result.Success)
            {
                throw new InvalidOperationException("The script does not compile: " +
                    string.Join("; ", result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
            }
            try
            {
                // Every type with a public static parameterless Main has it called, in the order
                // GetTypes returns them; types without one are skipped.
                foreach (Type module in Assembly.LoadFrom(dllPath).GetTypes())
                    module.GetMethod("Main", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null)?.Invoke(null, null);
            }
            catch (TargetInvocationException ex)
            {
                // The script's own exception is rethrown with its stack trace, so Run records its
                // message rather than that of the reflection wrapper.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        /// <summary>Files this run's log into the vault folder logPath (from the vault's root when relative), as the PDFs are.</summary>
        private void SaveLogsToVault(string logPath, List<EdmTaskFileInfo> files, string instanceGuid)
        {
            Logger.LogMsg(string.Format("{0} of {1} files converted", files.Count(f => f.success), files.Count), Logger.LogLevel.Info);
            // The log is copied into the instance's temp folder, overwriting an earlier copy, so
            // the copy and not the logger's own file goes to the vault.
            string tempLog = Path.Combine(Path.GetTempPath(), "SWPDFTaskAddIn", instanceGuid, instanceGuid + ".log");
            Directory.CreateDirectory(Path.GetDirectoryName(tempLog));
            File.Copy(Path.Combine(Logger.GetFolder(), Logger.GetFileName()), tempLog, true);
            // The log travels as one record marked as a success, its vault path e.g.
            // C:\Vault\Logs\<guid>.log for the root C:\Vault and logPath Logs; a rooted logPath
            // replaces the root in Path.Combine.
            List<EdmTaskFileInfo> log = new List<EdmTaskFileInfo>
            {
                new EdmTaskFileInfo { OutputFilePath = Path.Combine(vault_.RootFolderPath, logPath, instanceGuid + ".log"), TempOutputFilePath = tempLog, success = true }
            };
            AddFiles(instance, false, ref log);
        }

        /// <summary>The PDFs made are plain files again (not read-only, not temporary) before they are checked in.</summary>
        private void SetFileAttributes(List<EdmTaskFileInfo> files)
        {
            // Failed files are skipped, and an empty or missing path is passed over.
            foreach (EdmTaskFileInfo file in files.Where(f => f.success))
            {
                foreach (string path in new[] { file.OutputFilePath, file.SecOutputFilePath })
                {
                    // Normal clears every other attribute, read-only and temporary included.
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                        File.SetAttributes(path, FileAttributes.Normal);
                }
            }
        }
    }
}
