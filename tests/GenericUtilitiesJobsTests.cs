/*
 * Exercises the GenericUtilities helpers against the real file system, processes, registry and
 * Windows Forms controls. The areas covered are files and folders, property and XML documents,
 * per-user settings under local application data, user rights and roles, the item tree, data table
 * and grid helpers, images, commands and checksums. Each test uses its own temporary folder or a
 * uniquely named key, module or instance name, so runs do not collide. Tests that switch the
 * culture or an environment variable put it back before leaving.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DatabaseUtilities;
using GenericUtilities;
using Xunit;

namespace WelmeRa.Tests
{
    public class GenericUtilitiesJobsTests
    {
        static string NewFolder()
        {
            // Makes a fresh folder under the system temp path; the path it returns is the test's
            // root.
            return Utilities.CreateTempFolder(Path.GetTempPath(), "", true, true);
        }

        [Fact]
        public void FilesFoldersProcessesAndArguments()
        {
            string root = NewFolder();
            string file = Path.Combine(root, "a", "b", "c.txt");
            // The test expects CreateFile to make the missing folders a and b as well.
            Utilities.CreateFile(file, "data");
            Assert.Equal("data", Utilities.GetFileData(file));
            // A bare file name and the root path have no folders to create, and neither call may
            // throw.
            Utilities.CheckFolders("bare.xml");
            Utilities.CheckFolders("/");
            Utilities.CopyFile(file, Path.Combine(root, "copy", "c.txt"), true);
            Utilities.MoveFile(Path.Combine(root, "copy", "c.txt"), Path.Combine(root, "moved", "d.txt"), true);
            Assert.False(File.Exists(Path.Combine(root, "copy", "c.txt")));
            Assert.Equal("data", Utilities.GetFileData(Path.Combine(root, "moved", "d.txt")));
            Utilities.DoBackup(file, Path.Combine(root, "backup"));
            Utilities.DeleteFile(file);
            // Once the source is deleted, copying it throws ApplicationException rather than an IO
            // exception.
            Assert.Throws<ApplicationException>(() => Utilities.CopyFile(file, Path.Combine(root, "x.txt"), true));
            // DoBackup stored c.txt under backup, and DoRestore puts it back into a/b.
            Utilities.DoRestore(Path.Combine(root, "backup", "c.txt"), Path.Combine(root, "a", "b"));
            Assert.True(Utilities.CheckFile(file));
            // The wildcard keeps the name's base and swaps in the extension from the pattern:
            // report.txt with *.bak gives report.bak.
            Assert.Equal("report.bak", Utilities.TranslateWildcard("report.txt", "*.bak"));
            // With "-returnLog" the process output is returned; seq's 20000 lines check that a
            // long output arrives whole, down to the last line.
            Assert.Equal("hello" + Environment.NewLine, Utilities.RunProcess("/bin/echo", "-returnLog", false, "hello"));
            Assert.EndsWith("\n20000\n", Utilities.RunProcess("/usr/bin/seq", "-returnLog", false, "1", "20000"));
            string name = "welmera-" + Guid.NewGuid();
            Assert.True(Utilities.IsSingleInstance(name));
            // The first call takes the name; a second call in the same process with the same name
            // gets false.
            Assert.False(Utilities.IsSingleInstance(name));
            // Returns what lies between the first start marker and the end marker after it, so
            // "a|b|c" gives "b".
            Assert.Equal("b", Utilities.ExtractText("a|b|c", "|", "|"));
            Assert.Equal("x", Utilities.ExtractText("<<x>>", "<<", ">>"));
            Assert.Equal("in.xml", Utilities.GetArgument("-file:in.xml", "-file"));
            // Arguments may separate name and value with ":" or "=".
            Assert.True(Utilities.IsArgument("-file=in.xml", "-file"));
            Utilities.DeleteFolder(root, true, true);
            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void PropertyFilesAreSavedLoadedAndLookedUp()
        {
            string file = Path.Combine(NewFolder(), "props.xml");
            ItemProperties props = new ItemProperties();
            // Loading with no text starts an empty property document for the values set below.
            props.LoadXml();
            props["colour"] = "blue";
            props["size"] = "3";
            props.Save(file);
            ItemProperties again = new ItemProperties();
            Assert.True(again.Load(file));
            Assert.Equal("blue", again.GetValue("colour"));
            Assert.Equal("3", again["size"]);
            // Setting a value to null removes it, and Save without a path writes to the file that
            // was loaded; reloading props shows that size is gone.
            again["size"] = null;
            again.Save();
            Assert.True(props.Load(file));
            Assert.Null(props["size"]);

            XmlHelper xml = new XmlHelper("<root><a x=\"1\">text</a><n>42</n><b>true</b></root>");
            Assert.Equal("text", xml.GetStringValue("root/a", false));
            Assert.Equal("1", new XmlHelper("<root><a x=\"1\"/></root>").GetStringAttr("root/a", "x", true));
            // With an attribute name, FindValue returns the attribute's text, here x=1, not the
            // element's text.
            Assert.Equal("1", Utilities.FindValue(xml.XML, "/root/a", "x"));
            Assert.Equal(42, Utilities.FindValueNumber(xml.XML, "/root/n", null, -1));
            Assert.True(Utilities.FindValueBoolean(xml.XML, "/root/b", null));
            // A path that matches nothing gives back the default, -1.
            Assert.Equal(-1, Utilities.FindValueNumber(xml.XML, "/root/none", null, -1));
            Assert.Equal(string.Empty, new XmlHelper("<root/>").GetStringAttr("none", "x", false));

            // comments and a repeated name in a property file, a file with another root element
            ItemProperties commented = new ItemProperties();
            Assert.True(commented.LoadXml("<properties><!-- note --><a>1</a><a>2</a></properties>"));
            // With a repeated name the first element wins, so a reads 1.
            Assert.Equal("1", commented["a"]);
            commented["b"] = "x";
            // GetText keeps the comment and both a elements, and the new b is appended at the end.
            Assert.Equal("<properties><!-- note --><a>1</a><a>2</a><b>x</b></properties>", commented.GetText());
            ItemProperties other = new ItemProperties();
            Assert.True(other.LoadXml("<settings><k>v</k></settings>"));
            other["c"] = "d";
            // Under a root other than properties, new values go into a properties element added as
            // the root's last child.
            Assert.Equal("<settings><k>v</k><properties><c>d</c></properties></settings>", other.GetText());

            // items set by a path and an attribute, under the root after a declaration; numbers with a dot in any culture
            XmlHelper items = new XmlHelper("<?xml version=\"1.0\"?><root/>");
            items.SetItemNode(null, "a/b", "id", "5");
            // A second call with another id adds a sibling b instead of changing the first one,
            // and the XML declaration is not taken as the root.
            items.SetItemNode(null, "a/b", "id", "6");
            Assert.Equal("<root><a><b id=\"5\" /><b id=\"6\" /></a></root>", items.XML.DocumentElement.OuterXml);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // In de-DE the decimal separator is a comma, so this checks that numbers written with
            // a dot still read as 2.5 and 1.5.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                XmlHelper numbers = new XmlHelper("<root x=\"1.5\"><n>2.5</n></root>");
                Assert.Equal(2.5, numbers.GetNumericValue(numbers.XML.DocumentElement, "n", true));
                Assert.Equal(1.5, numbers.GetNumericAttr(numbers.XML.DocumentElement, "", "x", true));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UserSettingsLiveUnderLocalApplicationData()
        {
            string module = "welmera-test-" + Guid.NewGuid().ToString("N");
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            ResourceHelper resource = new ResourceHelper(ResourceHelper.ReferenceType.ipAddress);
            resource.ConnInfo.Server.Type = "oracle";
            resource.ConnInfo.Server.IpAddress = "localhost";
            resource.ConnInfo.AliasName = "db";
            UserInfo info = new UserInfo(module, resource);
            // The base path is the module folder under local application data plus a name built
            // from the alias and the address, "db_localhost_" here.
            Assert.Equal(Path.Combine(local, module, "db_localhost_"), info.BasePathName);
            Assert.True(info.AddItem("wifi", false));
            Assert.True(info.SetItemProperty("password", "secret"));
            info.SetItemProperty("port", "80", false, true);
            info.SetItemProperty("port", "443", false, true);
            // Setting port twice with the last argument true keeps both values, 80 and 443, as
            // value elements of one property.
            Assert.Equal(new[] { "80", "443" }, info.GetItemPropertyItems("property[@name='port']/value"));
            Assert.True(info.FindItemProperty("password", "secret"));
            Assert.False(info.FindItemProperty("password", "wrong"));
            Assert.False(info.FindItem("other", "x"));
            info.Save();
            UserInfo again = new UserInfo(module, resource);
            // A new UserInfo for the same module and resource reads back what Save wrote,
            // including the password.
            Assert.Contains("secret", again.XML.OuterXml);

            UserEnvironment environment = new UserEnvironment(module, null);
            Assert.Equal(Path.Combine(local, module), environment.BasePathName);
            string source = NewFolder();
            File.WriteAllText(Path.Combine(source, "map.txt"), "v1");
            Assert.True(environment.CheckFiles("files", source));
            Assert.Equal("v1", File.ReadAllText(Path.Combine(local, module, "files", "map.txt")));
            File.WriteAllText(Path.Combine(source, "map.txt"), "v2!");
            // When the source file changes, here to three characters, CheckFiles copies it again
            // over the old copy.
            Assert.True(environment.CheckFiles("files", source));
            Assert.Equal("v2!", File.ReadAllText(Path.Combine(local, module, "files", "map.txt")));
            int version;
            // Of the versioned names a_[1] and a_[2] for a.txt, the highest version wins and its
            // number is returned in version.
            Assert.Equal("a_[2].txt", environment.FindFileWithVersion(new[] { new FileInfo("a_[2].txt"), new FileInfo("a_[1].txt") }, "a.txt", out version).Name);
            Assert.Equal(2, version);

            UserPreferences preferences = new UserPreferences();
            Assert.True(preferences.LoadXml("<lang>en</lang>"));
            Assert.Equal("en", preferences["lang"]);
            preferences["lang"] = "de";
            preferences.Save(Path.Combine(local, module, "preferences.xml"));
            UserPreferences loaded = new UserPreferences();
            // Load takes the module name and finds the preferences.xml saved just above in that
            // module's folder.
            Assert.True(loaded.Load(module));
            Assert.Equal("de", loaded["lang"]);
            // Removes the module folder so the run leaves nothing under local application data.
            Directory.Delete(Path.Combine(local, module), true);
        }

        [Fact]
        public void ProfilesRolesAndRights()
        {
            UserProfile system = new UserProfile();
            // The system user is the signed-in account, so its name matches Environment.UserName.
            Assert.True(system.GetSystemUser());
            Assert.Equal(Environment.UserName, system.Name);
            UserDetails details = new UserDetails(UserDetails.UserType.system);
            Assert.Equal(Environment.UserName, details.Username);
            Assert.NotEqual(DateTime.MinValue, details.LastLogin);
            UserDetails fake = new UserDetails(UserDetails.UserType.fake);
            fake.Username = "tester";
            fake.FullName = "Test Er";
            Assert.Equal("tester", fake.Username);
            Assert.Equal("Test Er", fake.FullName);

            UserProfile user = new UserProfile("1", "ann");
            // The stored password is base64 text while TestPassword takes plain text; a correct
            // password also marks the user as logged in.
            user.Password = Security.ConvertToBase64("pw");
            Assert.False(user.TestPassword("wrong"));
            Assert.True(user.TestPassword("pw"));
            Assert.True(user.LoggedIn);

            // Rights are keyed by ID, while ResetRights and ResetRoles below take comma-separated
            // names.
            user.AllRights = new[] { new RightProfile("r1", "Read"), new RightProfile("r2", "Write"), new RightProfile("r3", "Delete") }.ToDictionary(r => r.ID);
            user.AllRoles = new Dictionary<string, RoleProfile> { { "o1", new RoleProfile("o1", "Clerk") } };
            user.ResetRights("Read,Write");
            user.ResetRoles("Clerk");
            Assert.Equal("Clerk", user.RoleNames);
            // A comma asks for all listed rights and a bar for any one of them: Read,Delete fails
            // on Delete, while Delete|Write passes on Write.
            Assert.True(user.HasAccessRight("Read,Write"));
            Assert.False(user.HasAccessRight("Read,Delete"));
            Assert.True(user.HasAccessRight("Delete|Write"));
            Assert.False(user.HasAccessRight("Delete|Nothing"));
            user.RemoveRight(new RightProfile("r2", "Write"));
            Assert.False(user.HasAccessRight("Write"));
            // Adding a role the user already has leaves RoleNames as it was.
            user.AddRole(new RoleProfile("o1", "Clerk"));
            Assert.Equal("Clerk", user.RoleNames);
            // An admin role grants a right the user was never given, so Delete now passes.
            user.AddRole(new RoleProfile("o2", "Boss", true));
            Assert.True(user.HasAccessRight("Delete"));
        }

        static GenericItem Folder(string id, string name, string path)
        {
            return new GenericItem(id, "root", name) { ItemType = GenericItem.ItemTypes.folderItem, ItemPath = path };
        }

        [Fact]
        public void ItemTreeFindsMovesUndoesAndOverrides()
        {
            GenericItemDatabase db = new GenericItemDatabase();
            db.Initialize();
            GenericItem root = new GenericItem("root", "root", "Root") { ItemType = GenericItem.ItemTypes.rootItem, ItemPath = "/" };
            GenericItem rules = Folder("f1", "Rules", "/Rules");
            GenericItem archive = Folder("f2", "Archive", "/Archive");
            GenericItem rule = new GenericItem("i1", "root", "Check") { ItemType = GenericItem.ItemTypes.objectItem };
            rules.ParentID = "root";
            archive.ParentID = "root";
            rule.ParentID = "f1";
            db.AddFolder("root", root);
            db.AddFolder("f1", rules);
            db.AddFolder("f2", archive);
            db.AddItem("i1", rule);
            // Parents are given by ParentID before each item is added, and the lookups below are
            // checked only after FinishInitialization.
            db.FinishInitialization();
            Assert.Same(root, db.RootItem);
            // Path lookup ignores case: "/rules" finds the folder whose path is "/Rules".
            Assert.Same(rules, db.FindFolderByPath("/rules"));
            Assert.Same(rule, db.FindItemByName("Check"));
            Assert.Same(rule, rules.FindChildItemByName("Check"));
            // FindChild searches below direct children too: rule sits under Rules, which sits
            // under root.
            Assert.True(root.FindChild(rule));

            rule.Move(archive);
            Assert.True(rule.Moved);
            Assert.Null(rules.FindChildItem("i1"));
            Assert.Same(rule, archive.FindChildItem("i1"));
            // UndoMove puts the item back under its former parent and takes it out of the new one.
            Assert.True(rule.UndoMove());
            Assert.Same(rule, rules.FindChildItem("i1"));
            Assert.Null(archive.FindChildItem("i1"));

            GenericItem other = new GenericItem("i2", "root", "Other") { ItemType = GenericItem.ItemTypes.objectItem };
            // The override link is kept on both items: rule lists other as overridden, and other
            // finds rule by its ID.
            Assert.True(rule.AddItemToOverride(other));
            Assert.True(other.AddItemThatOverrides(rule));
            Assert.Same(rule, other.FindItemThatOverrides("i1"));
            rule.ScriptText = "return 1;";
            Assert.Equal("return 1;", rule.ScriptText);

            GenericItem newArchive = Folder("f2", "Archive", "/Archive");
            // With the third argument true, an item with an existing ID replaces the old one, and
            // path lookup then finds the new folder.
            Assert.True(db.AddFolder("f2", newArchive, true));
            Assert.Same(newArchive, db.FindFolderByPath("/archive"));
            Assert.True(db.RemoveFolder("f2"));
            Assert.Null(db.FindFolderByPath("/archive"));

            // The copy constructor carries over the entry and exit rule texts.
            CustomProperty copied = new CustomProperty(new CustomProperty("p", 1, false, true) { RuleOnEntry = "in", RuleOnExit = "out" });
            Assert.Equal("in out", copied.RuleOnEntry + " " + copied.RuleOnExit);
        }

        [Fact]
        public void DataRowsTablesAndControls()
        {
            // A "name;length" column spec sets MaxLength, here 10.
            DataTable table = Utilities.CreateTable("name;10", "count");
            table.Columns.Add("when", typeof(DateTime));
            table.Columns.Add("big", typeof(long));
            table.Columns.Add("price", typeof(double));
            table.Columns.Add("amount", typeof(decimal));
            table.Rows.Add("a", "x", new DateTime(2020, 1, 2), 7L, 2.5, 3.5m);
            table.Rows.Add("b", "y", DBNull.Value, 8L, 1.0, 4m);
            Assert.Equal(10, table.Columns["name"].MaxLength);
            DataRow row = table.Rows[0];
            Assert.Equal("7", Utilities.GetStringValue(row, "big"));
            Assert.Equal("2.5", Utilities.GetStringValue(row, 4));
            Assert.Equal(new DateTime(2020, 1, 2), Utilities.GetDatetimeValue(row, "when"));
            // A DBNull date reads as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, Utilities.GetDatetimeValue(table.Rows[1], 2));
            Assert.Equal(7, Utilities.GetNumericValue(row, "big", -1));
            // The decimal 3.5 reads as 3 through GetNumericValue.
            Assert.Equal(3, Utilities.GetNumericValue(row, "amount", -1));
            Assert.Equal(2.5, Utilities.GetDoubleValue(row, "price", -1));
            // Values can be read by column index too; the long 7 in column 3 reads as 7.0.
            Assert.Equal(7.0, Utilities.GetDoubleValue(row, 3, -1));
            Assert.Equal(1, Utilities.FindString(table, "name", "b"));
            Assert.Equal(-1, Utilities.FindString(table, "name", "z"));

            DataGridView grid = new DataGridView();
            grid.Columns.Add("Name", "Name");
            grid.Columns.Add("Kind", "Kind");
            Form form = new Form();
            form.Controls.Add(grid);
            // The form is shown so the grid is live, and the Big column is added only after that.
            form.Show();
            grid.Columns.Add("Big", "Big");
            // Each mapping is "GridColumn=tableColumn", or a quoted literal after "=" that fills
            // every row, as Kind shows.
            Utilities.PopulateGrid(grid, table, "Name=name", "Kind='fixed'", "Big=big");
            Assert.Equal("b", grid.Rows[1].Cells["Name"].Value);
            Assert.Equal("fixed", grid.Rows[0].Cells["Kind"].Value);
            Assert.Equal(1, Utilities.FindString(grid, "Name", "b"));
            // A search for "8" finds the row whose Big came from the long 8.
            Assert.Equal(1, Utilities.FindString(grid, "Big", "8"));
            ComboBox combo = new ComboBox();
            Utilities.PopulateComboBox(combo, table, "name");
            Assert.Equal(new object[] { "a", "b" }, combo.Items.Cast<object>());
            ListBox list = new ListBox();
            Utilities.PopulateListBox(list, table, "name", "count");
            // The test expects 4 entries from the two rows and the two named columns.
            Assert.Equal(4, list.Items.Count);
            // Colours are given as "key:Colour" pairs joined by "|"; sel-bg sets the selection
            // background.
            Utilities.SetGridColors(grid, "sel-bg:Red|rw-bg:Yellow");
            Assert.Equal(Color.Red, grid.DefaultCellStyle.SelectionBackColor);
            Assert.Equal(Color.Blue, Utilities.GetColor("rw-fg:Blue", Color.Black));
            form.Close();
        }

        [Fact]
        public void RegistryKeysAreWrittenAndRead()
        {
            // A GUID in the key path keeps each run under its own key.
            string path = @"Software\WelmeRaTests\" + Guid.NewGuid().ToString("N");
            Utilities.WriteRegistryKey(path, "name", "value");
            Utilities.WriteRegistryKey(path, "count", 5);
            Assert.Equal("value", Utilities.ReadRegistryStringKey(path, "name", "none"));
            Assert.Equal("guest", Utilities.ReadRegistryStringKey(path, "user", "guest"));
            Assert.Equal(5, Utilities.ReadRegistryNumericKey(path, "count", -1));
            Assert.Equal(-1, Utilities.ReadRegistryNumericKey(path, "missing", -1));
            // A missing value under an existing key gives the default, but a key that does not
            // exist throws ApplicationException.
            Assert.Throws<ApplicationException>(() => Utilities.ReadRegistryStringKey(path + "-none", "name", "none"));
        }

        [Fact]
        public void ImagesCommandsAndChecksums()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "common"));
            foreach (string name in new[] { "folders.jpg", "folder.jpg", "server.png", "servers.png", "database.png", "email.png", "repository.png",
                "preferences.png", "ipAddress.png", "nameTag.jpg", "userInterface.png", "logs.jpg", "progress.png", "file4.png", "zipFile.gif",
                "collection.png", "word.jpg", "map.gif", "rules.png", "xml.png", "sql.png", "folder_removed.jpg", "file4_removed.png", "user.jpg",
                "user_removed.jpg", "customer.png", "diagram.png", "file4_overriden.png", "file4_overrider.png", "search.jpg", "script_gear.png",
                "script_gear_removed.png", "text2.png" })
            {
                using (Bitmap image = new Bitmap(4, 4))
                    image.Save(Path.Combine(folder, "common", name));
            }
            // ImageCollection loads its images from the common folder under the path in
            // OBJ_MGR_IMAGES; the variable is cleared right after so no other test sees it.
            Environment.SetEnvironmentVariable("OBJ_MGR_IMAGES", folder);
            Assert.Equal(34, new ImageCollection().Images.Images.Count);
            Environment.SetEnvironmentVariable("OBJ_MGR_IMAGES", null);

            CustomImage sized = new CustomImage("map", "Map", "map.bmp", 20, 30);
            Assert.Equal(20, sized.Width);
            Assert.Equal(30, sized.Height);
            // Without a size the image defaults to a width of 100.
            Assert.Equal(100, new CustomImage("map", "Map", "map.bmp").Width);

            object asked = null;
            CustomCommand command = new CustomCommand("open", "Ctrl+O", "Open", null, (sender, data) => asked = data, GenericItem.ItemTypes.objectItem);
            // RequestEvent calls the delegate given to the constructor and passes the data
            // through, here "open".
            command.RequestEvent(command, "open");
            Assert.Equal("open", asked);
            Assert.Equal(new[] { GenericItem.ItemTypes.objectItem }, command.RequestedTypes);

            Assert.Equal(0x2DFD2D88, CRC32.Compute("123456789"));
        }
    }
}
