// Stand-in for Unimgpicker (Kakera), the device's image picker: Show completes with the path of the image
// file named by the setting IMAGE_PICKER_FILE, copied to the output file; without the setting the user
// cancels and nothing completes.
using System;
using System.IO;
using UnityEngine;

namespace Kakera
{
    public class Unimgpicker : MonoBehaviour
    {
        public delegate void ImageDelegate(string path);
        public event ImageDelegate Completed;

        /// <summary>
        /// title and maxSize are ignored here, while Unimgpicker scales the picked image down to
        /// maxSize.
        /// </summary>
        public void Show(string title, string outputFileName, int maxSize)
        {
            var source = Environment.GetEnvironmentVariable("IMAGE_PICKER_FILE");
            if (string.IsNullOrEmpty(source) || !File.Exists(source)) return;
            var path = Path.Combine(Application.persistentDataPath, outputFileName);
            File.Copy(source, path, true);
            picked = path;
            Invoke("Picked", 0.1f);
        }
        string picked;
        void Picked() { if (Completed != null) Completed(picked); }
    }
}
