/*
 * Saves files for the shared app code through the Xamarin.Forms dependency service, under a
 * "ZalteNo" folder at the root of external storage. CreateFile copies the bytes of an existing
 * file, and CreateTxt writes a string. Both get their target path from GetAbsPath, which creates
 * any missing folders. When storage fails, GetAbsPath returns null, both methods pass that null
 * back, and nothing is written.
 */
using System;
using System.IO;
using Android.OS;
using zalteno.Droid.Services;
using zalteno.Services;


[assembly: Xamarin.Forms.Dependency(typeof(AccessFileImplement))]
namespace zalteno.Droid.Services
{
    public class AccessFileImplement : IAccessFile
    {
        public string CreateFile(string FileName, string Folder, string SourcePath)
        {

            string absp = this.GetAbsPath(Folder, FileName);
            if (absp == null)
                return null;
            else
            {
                // The source file is read before an existing file is deleted, so a missing source
                // throws and the old file stays. A null path from GetAbsPath means storage failed
                // and the user was already alerted.
                byte[] sursa = System.IO.File.ReadAllBytes(SourcePath);
                if (System.IO.File.Exists(absp))
                {
                    System.IO.File.Delete(absp);
                }
                System.IO.File.WriteAllBytes(absp, sursa);

             

                return absp;
            }

        }
        public string CreateTxt(string FileName, string Folder, string Text)
        {

            string absp = this.GetAbsPath(Folder, FileName);
            if (absp == null)
                return null;
            else
            {
                if (System.IO.File.Exists(absp))
                {
                    System.IO.File.Delete(absp);
                }
                using (StreamWriter sw = new StreamWriter(absp))
                {
                    // WriteLine adds a line terminator, so the file ends with a newline even when
                    // Text is empty.
                    sw.WriteLine(Text);
                }


               

                return absp;
            }

        }
        public string GetAbsPath(string fold, string file)
        {
      
            try
            {
                // The ZalteNo folder and the requested subfolder are each created on demand, so
                // the first call builds the whole tree.
                var documentsmain = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "ZalteNo");
                if (!System.IO.Directory.Exists(documentsmain))
                {
                    System.IO.Directory.CreateDirectory(documentsmain);
                }
                var documents = System.IO.Path.Combine(documentsmain, fold);
                if (!System.IO.Directory.Exists(documents))
                {
                    System.IO.Directory.CreateDirectory(documents);
                }
                // A null file name returns the folder path itself. For example, fold "Docs" with
                // file "a.txt" gives "<external storage>/ZalteNo/Docs/a.txt".
                return  file ==null?documents:  System.IO.Path.Combine(documents, file);
               
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // A storage error or a denied storage permission; other exceptions still propagate.
                App.Alert("EROARE", "Aplicatia necesita accesul Storage !", "OK");
            }
            // Reached only after the catch block has shown its alert.
            return null;




        }




    }
}
