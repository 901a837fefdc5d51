// Stand-in for Sitecore.Kernel (host): loads the in-memory databases from item files.
//
// Item file format: every *.xml under <SiteRoot>/App_Data/items/ (recursively, read in path order):
//   <items databases="master web">                      (databases: default "master web")
//     <item id="{GUID}" name="home" template="{GUID} or /sitecore/templates/path" parent="{GUID} or /path">
//       <field id="{GUID}">value</field>                  (by field ID)
//       <field name="Title">value</field>                 (by name, resolved against the item's template)
//       <item ...>children</item>
//     </item>
//   </items>
// A field whose content is XML elements (rules, layouts) keeps that XML as its value.
// "parent" is read on top-level items only; a top-level item without it stays where an item with that ID already
// is, else it goes under /sitecore. Parents are resolved after all files are read. An item met again (same ID, in
// the built-in items below or in another file) is merged: given name/template/fields replace, children are added.
// An item without id gets one derived from its parent and name, so it is the same in every database.
// Templates: an item with template {AB86861A-...} (Template) whose children with template {E269FBB5-...}
// (Template section) hold template fields {455A3E98-...}; a field's "Type" field ({AB162CC0-...}) gives its type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;

namespace Sitecore.Data
{
    internal static class ItemLoader
    {
        private const string Tpl = "{AB86861A-6030-46C5-B394-E8F99E8B87DB}", Sec = "{E269FBB5-3750-427A-9149-7AA950B49301}",
            Fld = "{455A3E98-A627-4B40-8035-E683A0331AC7}", Folder = "{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}", Type = "{AB162CC0-DC80-4ABF-8871-998EE5D7BA32}";

        // The standard roots and the system templates the stand-in itself reads.
        private static readonly string BuiltIn = (@"<items>
<item id='{11111111-1111-1111-1111-111111111111}' name='sitecore' template='F'>
 <item id='{0DE95AE4-41AB-4D01-9EB0-67441B7C2450}' name='content' template='F'/>
 <item id='{EB2E4FFD-2761-4653-B052-26A64D385227}' name='layout' template='F'>
  <item id='{E18F4BC6-46A2-4842-898B-B6613733F06F}' name='Devices' template='F'/>
 </item>
 <item id='{3D6658D8-A0BF-4E75-B3E2-D050FABCF4E1}' name='media library' template='F'/>
 <item id='{13D6D6C6-C50B-4BBD-B331-2B04F1A58F21}' name='system' template='F'/>
 <item id='{3C1715FE-6A13-4FCF-845F-DE308BA9741D}' name='templates' template='F'>
  <item id='{B3F5B6F1-A1EA-413E-93E0-7FA8E0C437C3}' name='System' template='F'>
   <item id='{AB86861A-6030-46C5-B394-E8F99E8B87DB}' name='Template' template='T'/>
   <item id='{E269FBB5-3750-427A-9149-7AA950B49301}' name='Template section' template='T'/>
   <item id='{455A3E98-A627-4B40-8035-E683A0331AC7}' name='Template field' template='T'>
    <item name='Data' template='S'><item id='{AB162CC0-DC80-4ABF-8871-998EE5D7BA32}' name='Type' template='L'/></item>
   </item>
   <item id='{1930BBEB-7805-471A-A3BE-4858AC7CF696}' name='Standard template' template='T'>
    <item name='Standard fields' template='S'>
     <item id='{12C33F3F-86C5-43A5-AEB4-5598CEC45116}' name='__Base template' template='L'><field id='Y'>Treelist</field></item>
     <item id='{B5E02AD9-D56F-4C41-A065-A133DB87BDEB}' name='__Display name' template='L'/>
     <item id='{F1A1FE9E-A60C-4DDB-A3A0-BB5B29FE732E}' name='__Renderings' template='L'><field id='Y'>Layout</field></item>
     <item id='{04BF00DB-F5FB-41F7-8AB7-22408372A981}' name='__Final Renderings' template='L'><field id='Y'>Layout</field></item>
    </item>
   </item>
   <item id='{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}' name='Folder' template='T'/>
   <item id='{B6F7EEB4-E8D7-476F-8936-5ACE6A76F20B}' name='Device' template='T'>
    <item name='Data' template='S'><item id='{207C57AA-21CB-4400-951A-14B8EE930D5C}' name='Default' template='L'><field id='Y'>Checkbox</field></item></item>
   </item>
   <item id='{27D06C1E-C641-4195-9479-110AE8618FAC}' name='Rule Element' template='T'>
    <item name='Data' template='S'><item id='{5446F4C4-EEB1-4CF6-A248-247643B70C36}' name='Type' template='L'/></item>
   </item>
   <item id='{962B53C4-F93B-4DF9-9821-415C867B8903}' name='File' template='T'>
    <item name='Media' template='S'><item id='{630E3F7A-505A-4BC8-A065-C125ACA8F66E}' name='Extension' template='L'/></item>
   </item>
  </item>
 </item>
</item>
</items>").Replace("'F'", "'" + Folder + "'").Replace("'T'", "'" + Tpl + "'").Replace("'S'", "'" + Sec + "'")
            .Replace("'L'", "'" + Fld + "'").Replace("'Y'", "'" + Type + "'");

        private class Pending
        {
            public Item Item;
            public string Ref;
            public string Value;
        }

        internal static Dictionary<string, Database> LoadAll()
        {
            var dbs = new[] { "master", "web" }.ToDictionary(n => n, n => new Database(n), StringComparer.OrdinalIgnoreCase);
            var parents = new List<Pending>();
            var templates = new List<Pending>();
            var fields = new List<Pending>();
            var sources = new List<KeyValuePair<string, XElement>> { new KeyValuePair<string, XElement>("(built-in)", XElement.Parse(BuiltIn)) };
            string dir = Path.Combine(ConfigReader.SiteRoot, "App_Data", "items");
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    try { sources.Add(new KeyValuePair<string, XElement>(file, XElement.Load(file))); }
                    catch (Exception ex) { Log.Error("Could not read the item file " + file, ex, typeof(ItemLoader)); }
                }
            }
            foreach (var source in sources)
            {
                string names = (string)source.Value.Attribute("databases") ?? "master web";
                foreach (string name in names.Split(new[] { ' ', ',', '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!dbs.TryGetValue(name, out Database db)) continue;
                    try
                    {
                        foreach (XElement e in source.Value.Elements("item")) Read(e, db, null, parents, templates, fields);
                    }
                    catch (Exception ex) { Log.Error("Could not load the item file " + source.Key, ex, typeof(ItemLoader)); }
                }
            }
            ResolveParents(parents);
            foreach (Pending p in templates)
            {
                Item template = p.Item.Database.GetItem(p.Ref);
                if (template != null) p.Item.Data.TemplateID = template.ID;
                else Log.Warn("Item file: template " + p.Ref + " of " + p.Item.Paths.FullPath + " not found.", typeof(ItemLoader));
            }
            // Repeated while some resolve: a "__Base template" given by name can add the fields others need.
            for (int before = -1; fields.Count != before;)
            {
                before = fields.Count;
                foreach (Pending p in fields.ToArray())
                {
                    var field = p.Item.Fields[p.Ref];
                    if (field == null) continue;
                    p.Item.Data.Fields[field.ID] = p.Value;
                    fields.Remove(p);
                }
            }
            foreach (Pending p in fields)
                Log.Warn("Item file: the template of " + p.Item.Paths.FullPath + " has no field '" + p.Ref + "'.", typeof(ItemLoader));
            return dbs;
        }

        private static void Read(XElement e, Database db, Item parent, List<Pending> parents, List<Pending> templates, List<Pending> fields)
        {
            string name = (string)e.Attribute("name");
            string idText = (string)e.Attribute("id");
            string parentRef = parent == null ? (string)e.Attribute("parent") : null;
            ID id = idText != null ? new ID(idText) : DerivedId((parent?.ID.ToString() ?? parentRef ?? "") + "/" + name);
            Item item = db.GetItem(id);
            if (item == null)
            {
                item = new Item(db, new ItemData(id, name ?? id.ToString(), ID.Null));
                db.Index[id] = item;
                if (parent == null && parentRef == null && id != ItemIDs.RootID) parentRef = ItemIDs.RootID.ToString();
            }
            if (name != null) item.Data.Name = name;
            string template = (string)e.Attribute("template");
            if (ID.TryParse(template, out ID templateId)) item.Data.TemplateID = templateId;
            else if (!string.IsNullOrEmpty(template)) templates.Add(new Pending { Item = item, Ref = template });
            if (parent != null) db.Attach(item, parent);
            else if (parentRef != null) parents.Add(new Pending { Item = item, Ref = parentRef });
            foreach (XElement f in e.Elements("field"))
            {
                string value = f.HasElements ? string.Concat(f.Nodes()) : f.Value;
                if (ID.TryParse((string)f.Attribute("id"), out ID fieldId)) item.Data.Fields[fieldId] = value;
                else fields.Add(new Pending { Item = item, Ref = (string)f.Attribute("name"), Value = value });
            }
            foreach (XElement child in e.Elements("item")) Read(child, db, item, parents, templates, fields);
        }

        private static void ResolveParents(List<Pending> pending)
        {
            for (bool progress = true; progress && pending.Count > 0;)
            {
                progress = false;
                foreach (Pending p in pending.ToArray())
                {
                    Item parent = p.Item.Database.GetItem(p.Ref);
                    if (parent == null || parent == p.Item || parent.Paths.LongID.Contains(p.Item.ID.ToString())) continue;
                    p.Item.Database.Attach(p.Item, parent);
                    pending.Remove(p);
                    progress = true;
                }
            }
            foreach (Pending p in pending)
            {
                Log.Warn("Item file: parent " + p.Ref + " of item " + p.Item.Name + " " + p.Item.ID + " not found; item left out.", typeof(ItemLoader));
                p.Item.Database.Remove(p.Item);
            }
        }

        private static ID DerivedId(string key)
        {
            using (var md5 = MD5.Create()) return new ID(new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(key.ToLowerInvariant()))));
        }
    }
}
