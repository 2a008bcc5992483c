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
        public string CreateFile(string FileName, string Direectory, string Text)
        {

            string absp = this.GetAbsPath(Direectory, FileName);
            if (absp == null)
                return null;
            else
            {
                // An existing file is deleted first so the result always replaces it; a null path
                // from GetAbsPath means storage failed and the user was already alerted.
                if (System.IO.File.Exists(absp))
                {
                    System.IO.File.Delete(absp);
                }
                // Text is read as a source file path, not as content; its bytes are copied into
                // the target, so a missing source throws after the old file is already deleted.
                System.IO.File.WriteAllBytes(absp, System.IO.File.ReadAllBytes(Text));

             

                return absp;
            }

        }
        public string CreateTxt(string FileName, string Direectory, string Text)
        {

            string absp = this.GetAbsPath(Direectory, FileName);
            if (absp == null)
                return null;
            else
            {
                if (System.IO.File.Exists(absp))
                {
                    System.IO.File.Delete(absp);
                }
                // WriteLine appends a line terminator after Text, so the file ends with a newline.
                StreamWriter sw;
                sw = new StreamWriter(absp);
                sw.WriteLine(Text);
                sw.Close();


               

                return absp;
            }

        }
        public string GetAbsPath(string fold, string file)
        {
      
            try
            {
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
                // A null file name returns the folder path itself, letting callers ask for the
                // directory.
                return  file ==null?documents:  System.IO.Path.Combine(documents, file);
               
            }
            catch (IOException)
            {
                // Only IOException is caught; other exceptions still propagate to the caller.
                App.Alert("EROARE", "Aplicatia necesita accesul Storage !", "OK");
            }
            return null;




        }




    }
}
