/*
 * Wraps one file path and deletes that file, ignoring errors, on Dispose or finalization unless
 * deletion was turned off. Relative names are placed under a subfolder of the system temp
 * directory, and the stream constructor fills a new temp file. Implicit conversions let an
 * instance be passed wherever a FileInfo or a path string is expected.
 */
using System;
using System.IO;

namespace SW.Common
  {
  public sealed class TemporaryFile : IDisposable
    {

    private readonly FileInfo file;
    private volatile bool disposed = false;
    public FileInfo FileInfo {get { return file; } }

    /// <summary>Deletes during finalization or at explicit dispose.</summary>
    public TemporaryFile() : this(Path.GetTempFileName()) { }

    private bool detele_at_dispose = true;
    public TemporaryFile(string fileName, bool detele_at_dispose = true )
      {
      this.detele_at_dispose = detele_at_dispose;
      // A relative name like "a.txt" becomes <temp>/SWE-SWPDM/a.txt. That folder isn't created
      // here, so CreateEmpty or the caller must create it before writing.
      if(Path.IsPathRooted(fileName) == false )
        {
        fileName = Path.Combine(Path.GetTempPath(), "SWE-SWPDM", fileName);
        }
      this.file = new FileInfo(fileName);
      }

    /// <summary>
    /// Deletion stays on, so the wrapped file is removed at dispose.
    /// </summary>
    public TemporaryFile(FileInfo temporaryFile)
      {
      this.file = temporaryFile;
      }

    public TemporaryFile(Stream initialFileContents, bool detele_at_dispose = true) : this()
      {
      this.detele_at_dispose = detele_at_dispose;
      // FileMode.Open succeeds because GetTempFileName in the chained constructor already created
      // the file, and `this` converts to its path.
      using(var destination = new FileStream(this, FileMode.Open))
        {
        initialFileContents.CopyTo(destination);
        }
      initialFileContents.Close();
      }

    public void CreateEmpty()
      {
      if(file.DirectoryName != null)
        {
        Directory.CreateDirectory(file.DirectoryName);
        }

      // Truncates any existing file to zero length, and Dispose releases the handle at once.
      File.Create(file.FullName).Dispose();
      }


    public static implicit operator FileInfo(TemporaryFile temporaryFile)
      {
      return temporaryFile.file;
      }

    public static implicit operator string(TemporaryFile temporaryFile)
      {
      return temporaryFile.file.FullName;
      }

    public static explicit operator TemporaryFile(FileInfo temporaryFile)
      {
      return new TemporaryFile(temporaryFile);
      }


    public void Dispose()
      {
      if(detele_at_dispose)
        {
        try
          {
          file.Delete();
          }
        catch(Exception)
          { }
        }
      disposed = true;
      }

    ~TemporaryFile()
      {
      if(!disposed)
        Dispose();
      }

    public static void MakeFileWriteEnabled(string targetFileName)
      {
      var targetFileInfo = new FileInfo(targetFileName);
      if(targetFileInfo.Exists && targetFileInfo.IsReadOnly)
        {
        var attributes = File.GetAttributes(targetFileName);
        // Clears only the read-only bit and keeps the other attributes.
        attributes = attributes & ~FileAttributes.ReadOnly;
        File.SetAttributes(targetFileName, attributes);
        }
      }
    }
  }
