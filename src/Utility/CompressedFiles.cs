using System;
using Ionic.Zip;

namespace Calranex.Utility
{
    /// <summary>
    /// Packs files into a ZIP archive, encrypted with a password when asked.
    /// </summary>
    public static class CompressedFiles
    {
        /// <summary>
        /// Writes pFiles (without their folders) into a new ZIP at pZipPath, AES-256 encrypted with pPassword when pEncrypt is set.
        /// Returns false on any failure.
        /// </summary>
        public static bool CompressFilesToZip(string pZipPath, bool pEncrypt, string pPassword, string[] pFiles)
        {
            Logger.Log("[debug] Entering CompressFilesToZip in CompressedFiles.cs", true, false, false, true);
            try
            {
                using (var zip = new ZipFile())
                {
                    if (pEncrypt)
                    {
                        zip.Password = pPassword;
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                    }
                    foreach (string file in pFiles)
                        zip.AddFile(file, "");
                    zip.Save(pZipPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log($"(error) creating ZIP file in CompressFilesToZip on CompressedFiles.cs. Path={pZipPath}, error={ex.Message}");
                return false;
            }
        }
    }
}
