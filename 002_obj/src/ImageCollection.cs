/*
 * Builds an ImageList of icons by loading a fixed sequence of image files from the "common"
 * subfolder of an image directory. The public static imageIndex fields give the list position of
 * each image. The load order in the constructor and those field values must therefore stay in
 * step: adding, removing or reordering a file shifts every later position. Loading happens once,
 * in the constructor, and Images then exposes the result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace GenericUtilities
{
  public class ImageCollection
  {
    private ImageList _images;
    private string _path = string.Empty;

    /// <summary>
    /// Takes the image directory from the OBJ_MGR_IMAGES environment variable first. It falls back
    /// to the imageFiles configuration entry only when that variable is unset.
    /// </summary>
    public ImageCollection()
    {
      try
      {
        string os = Environment.GetEnvironmentVariable("OBJ_MGR_IMAGES");

        if (os == null)
        {
          os = Utilities.GetConfigString("imageFiles",null,true);
        }

        // If neither source gives a directory, nothing loads and Images stays null, so code
        // reading Images must allow for null.
        if (os != null)
        {
          // The list is assigned before any file loads. If a file is missing, the catch leaves a
          // partial list holding only the images read before it, and every index at or past that
          // point is out of range.
          _images = new ImageList();
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","folders.jpg")));     // element 0
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","folder.jpg")));      // element 1
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","server.png")));        // element 2
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","servers.png")));        // element 3
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","database.png")));   // element 4
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","email.png")));      // element 5
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","repository.png")));  // element 6
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","preferences.png"))); // element 7
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","ipAddress.png")));   // element 8
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","nameTag.jpg")));      // element 9
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","userInterface.png")));// element 10
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","logs.jpg")));        // element 11
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","progress.png")));    // element 12
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","file4.png")));      // element 13
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","zipFile.gif")));    // element 14
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","collection.png")));  // element 15
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","word.jpg")));        // element 16
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","map.gif")));        // element 17
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","rules.png")));       // element 18
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","xml.png")));         // element 19
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","sql.png")));         // element 20
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","folder_removed.jpg")));// element 21
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","file4_removed.png")));// element 22
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","user.jpg")));         // element 23
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","user_removed.jpg"))); // element 24
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","customer.png")));    // element 25
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","diagram.png")));    // element 26
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","file4_overriden.png")));// element 27
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","file4_overrider.png")));// element 28
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","search.jpg")));         // element 29
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","script_gear.png")));      // element 30
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","script_gear_removed.png")));// element 31
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","text2.png")));      // element 32
          _images.Images.Add(Image.FromFile(Path.Combine(os,"common","folders.jpg")));     // element 33
        }
      }
      catch (Exception ex)
      {
        // Errors are shown in a message box instead of thrown, so construction completes even when
        // loading fails.
        MessageBox.Show(string.Format("GenericUtilities failed to load images\r\nERROR: {0}",ex.Message));
      }
    }

    /// <summary>
    /// Null when no image directory was found, and partial if a load failed midway.
    /// </summary>
    public ImageList Images
    {
      get { return _images; }    
    }
    /// <summary>
    /// Each value is one file's position in the load order above. folders.jpg is loaded at both 0
    /// and 33, so imageIndexFolderEmpty and imageIndexFolders show the same picture. These fields
    /// are public and writable, so reassigning one changes every lookup that reads it afterwards.
    /// </summary>
    public static int imageIndexFolderEmpty = 0;
    public static int imageIndexFolderFull = 1;
    public static int imageIndexServer = 2;
    public static int imageIndexServers = 3;
    public static int imageIndexDatabase = 4;
    public static int imageIndexEmail = 5;
    public static int imageIndexRepository = 6;
    public static int imageIndexPreferences = 7;
    public static int imageIndexAddress = 8;
    public static int imageIndexName = 9;
    public static int imageIndexUserInterface = 10;
    public static int imageIndexLogs = 11;
    public static int imageIndexProgress = 12;
    public static int imageIndexFile = 13;
    public static int imageIndexZipFile = 14;
    public static int imageIndexCollection = 15;
    public static int imageIndexDocumentation = 16;
    public static int imageIndexMap = 17;
    public static int imageIndexRules = 18;
    public static int imageIndexXml = 19;
    public static int imageIndexSql = 20;
    public static int imageIndexFolderRemoved = 21;
    public static int imageIndexFileRemoved = 22;
    public static int imageIndexUser = 23;
    public static int imageIndexUserRemoved = 24;
    public static int imageIndexCustomer = 25;
    public static int imageIndexRuleSet = 26;
    public static int imageIndexOverriden = 27;
    public static int imageIndexOverrider = 28;
    public static int imageIndexSearch = 29;
    public static int imageIndexRule = 30;
    public static int imageIndexRuleRemoved = 31;
    public static int imageIndexText = 32;
    public static int imageIndexFolders = 33;
  }
}
