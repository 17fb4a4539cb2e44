/*
 * Builds, stores and serves trees of presets held in a per-OEM SQLite database, where each row of
 * the link table joins a parent preset to a child with a semantic and a context. CompilePreset
 * loads one tree, adds an expiration date to its profile presets, gives duplicated parent-child
 * links their own copies of the child, then merges each child's text into its parent in the order
 * set by a semantics file. It returns the root's text encrypted behind a fixed prefix. The members
 * that touch the database each open their own connection through DbManager for the given oemID and
 * write GUIDs in their 32-digit "N" form. Failures are logged rather than thrown: callers get
 * null, false, a partial collection or the exception message instead.
 */
using CryptUtil;
using Ops;
using ServiceClient;
using System;
using System.Data.SQLite;
using System.IO;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;

namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        /// <summary>
        /// Returns the fully merged text of the preset with this id, encrypted and prefixed, or
        /// null when any step throws. LoadPresetTree supplies the tree's presets and links, and the
        /// steps below change those objects and a dictionary of preset text keyed by id, so their
        /// order matters. Profile dates are added first, duplicate links are re-keyed next, and
        /// merging comes last, because merging reads the re-keyed links and the copied entries.
        /// </summary>
        public string CompilePreset(Guid id, string oemID)
        {
            // Each log call passes the current source file name and line, read from a stack frame
            // that asks for file information, so those values depend on debug symbols being
            // available.
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                   Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                   "CompilePreset: Begining compiling preset with id: " + id.ToString());
            try
            {
                var presetTreeData = LoadPresetTree(id, oemID);
                var compiledPresets = new Dictionary<Guid, string>();
                foreach (var preset in presetTreeData.Presets)
                {
                    // Only profile presets get an expiration date; all other presets go into the
                    // dictionary unchanged.
                    if (preset.IsProfile)
                    {
                        var dataprofile = preset.Data;
                        // The date element goes just before the first "<IsRoot>" text. If that
                        // text is missing, IndexOf gives -1, Substring throws, and the whole
                        // compile returns null.
                        var rootprofile = dataprofile.IndexOf("<IsRoot>");
                        // GetExpirationDate is called once for each profile preset, with the same
                        // oemID each time; the "o" format writes the value in round-trip ISO 8601
                        // form.
                        var expiration = GetExpirationDate(oemID);
                        var expirationdate = "<ExpirationDate>" + expiration.ToString("o") + "</ExpirationDate>\n";

                        // Example: data "<P>\n<IsRoot>…" becomes
                        // "<P>\n<ExpirationDate>…</ExpirationDate>\n<IsRoot>…". The new element
                        // ends with its own newline, so MergePresets later sees it as a separate
                        // line.
                        preset.Data = dataprofile.Substring(0, rootprofile) + expirationdate + dataprofile.Substring(rootprofile, dataprofile.Length - rootprofile);
                    }
                    // Add throws on a repeated preset id, which ends the compile with null.
                    compiledPresets.Add(preset.Id, preset.Data);
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                   Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                   "CompilePreset: Adding preset with id: " + preset.Id.ToString());


                }
                // Only parents with more than one link are examined, and within them only children
                // linked more than once from that same parent. A child linked once from each of
                // several parents is not touched here.
                foreach (var parentgroup in presetTreeData.Links.GroupBy(x => x.ParentId).Where(x => x.Count() > 1))
                {
                    foreach (var childgroup in parentgroup.GroupBy(x => x.ChildId).Where(x => x.Count() > 1))
                    {
                        // Holds the key read in the last pass of the inner loop; that entry is
                        // removed once the group has been re-keyed.
                        Guid emptychild = Guid.Empty;
                        //Create preset that will have same data as before
                        foreach (var child in childgroup)
                        {
                            // Link is a reference type, since its properties are assigned through
                            // loop variables below, so the re-keying also changes the links held
                            // in childgroup. link.ChildId is therefore read fresh on each pass and
                            // may already be a key made by an earlier pass.
                            Link link = child;
                            Guid randomGuid = Guid.NewGuid();
                            // The copy takes whatever text is stored under the current child key,
                            // including any expiration date added above.
                            compiledPresets.Add(randomGuid, compiledPresets[link.ChildId]);
                            emptychild = link.ChildId;
                            // Links below the child are moved so they hang below the new key.
                            foreach (var item in presetTreeData.Links.Where(x => x.ParentId == link.ChildId))
                            {
                                item.ParentId = randomGuid;
                            }
                            // Every link that points at the child, from any parent, is moved to
                            // the new key.
                            foreach (var item in presetTreeData.Links.Where(x => x.ChildId == link.ChildId))
                            {
                                item.ChildId = randomGuid;
                            }
                        }
                        // Removal waits until every pass has run, because a later pass copies its
                        // text from the key an earlier pass created.
                        compiledPresets.Remove(emptychild);
                    }
                }


                // The semantics file sits next to the service assembly. CodeBase is a file URI, so
                // its path is unescaped (for example %20 back to a space) before the directory is
                // taken, and the "semantics_path" app setting is then appended.
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                // A missing file or setting makes this read throw, and the compile returns null.
                var lines = System.IO.File.ReadAllLines(Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)) + "\\" + ConfigurationManager.AppSettings["semantics_path"]);
                // Each line of the file is one semantic, and the lines set the merge order: every
                // link of one semantic is merged before any link of the next. A child is copied
                // into its parent as it stands at that moment, so its own children reach the
                // parent only if their semantics are listed earlier. Links whose semantic is not
                // listed are never merged, and a semantic listed twice is merged twice.
                foreach (string semantic in lines)
                {
                    string space = "  ";
                    // These four semantics indent the child's lines by four spaces; every other
                    // semantic uses two.
                    if (semantic == "email mapi" || semantic == "email smtp" || semantic == "email outlook" || semantic == "email oauth")
                    {
                        space = "    ";
                    }
                    foreach (var link in presetTreeData.Links)
                    {
                        if (link.Semantic == semantic)
                        {
                            // Both ids must be keys in the dictionary, or the indexer throws and
                            // the compile returns null. The parent's entry is replaced by the
                            // merged text, so later merges into that parent build on it.
                            compiledPresets[link.ParentId] = MergePresets(compiledPresets[link.ParentId], compiledPresets[link.ChildId], space);
                        }
                    }
                }
                // Only the entry for the requested id is encrypted and returned; the other entries
                // exist only to feed the merges.
                var encryptedPreset = NovaCryptUtil.EncryptString(compiledPresets[id], NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "CompilePreset: Ending with encryptedPreset : " + encryptedPreset);
                // The fixed prefix is placed in front of the encrypted text and is not itself
                // encrypted.
                return "NPRF#01" + encryptedPreset;
            }
            catch (Exception exc)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "CompilePreset: Exception - " + exc.Message);
                string message = exc.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "CompilePreset: Ending with null return");
            // Reached only when the try block threw.
            return null;
        }

        /// <summary>
        /// Returns the direct children of parentId, one Preset for each distinct matching row of
        /// the preset table, found through the link table. If reading the rows fails, the error is
        /// logged and the rows read so far are returned. If opening the database or starting the
        /// query fails, the result is null. An empty collection means there are no child links.
        /// </summary>
        public Collection<Preset> GetAllChildren(Guid parentId, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetAllChildren: Begining getting all childrens for preset with id: " + parentId.ToString());
            try
            {
                Collection<Preset> children = new Collection<Preset>();

                // The connection comes from DbManager for this oemID, and the using block disposes
                // it even when a step throws.
                using (var db = DbManager.CreateConnection(oemID))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        // The column order in the select fixes the reader indexes used below, from
                        // Data at 0 to PresetName at 11. parentId is written in "N" form, the same
                        // key form used by every query here.
                        cmd.CommandText = "select distinct Data,PKGuid,FileTimeLastSave,IsDefault,IsPrivate,IsProfile,IsVendor,IsTemporary,FKOwner,TypeGuid,Usage,PresetName " +
                            "from preset " +
                            "where PKGuid in (select FKChild from link where FKParent='" + parentId.ToString("N") + "')";
                        var reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                // LastSave is stored as a Windows file time and read back as UTC.
                                // The flag columns go through Convert.ToBoolean, so 0 becomes
                                // false and any nonzero number becomes true.
                                children.Add(new Preset
                                {
                                    Data = reader[0].ToString(),
                                    Id = Guid.Parse(reader[1].ToString()),
                                    LastSave = DateTime.FromFileTimeUtc(Convert.ToInt64(reader[2])),
                                    IsDefault = Convert.ToBoolean(reader[3]),
                                    IsPrivate = Convert.ToBoolean(reader[4]),
                                    IsProfile = Convert.ToBoolean(reader[5]),
                                    IsVendor = Convert.ToBoolean(reader[6]),
                                    IsTemporary = Convert.ToBoolean(reader[7]),
                                    Owner = Guid.Parse(reader[8].ToString()),
                                    TypeGuid = Guid.Parse(reader[9].ToString()),
                                    Usage = (int)reader[10],
                                    Name = reader[11].ToString(),
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "GetAllChildren: Exception when reading from db  - " + ex.Message);
                        }
                        finally
                        {
                            // The reader is closed in finally, so it is released whether or not
                            // reading failed.
                            reader.Close();
                        }

                    }
                    db.Close();
                }
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetAllChildren: Ending with returning " + children.Count.ToString() + " children");
                return children;

            }
            catch (Exception exc)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "GetAllChildren: Exception  - " + exc.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetAllChildren: Ending with null return");
            // Null here, unlike an empty collection, tells the caller that the database could not
            // be read.
            return null;
        }
        /// <summary>
        /// Joins child text into parent text line by line: every parent line but the last, then
        /// every child line but the first with space in front, then the parent's last line. Example
        /// with space "  ": parent lines &lt;A&gt;, &lt;x/&gt;, &lt;/A&gt; and child lines
        /// &lt;B&gt;, &lt;y/&gt;, &lt;/B&gt; give &lt;A&gt;, &lt;x/&gt;, "  &lt;y/&gt;", "
        /// &lt;/B&gt;", &lt;/A&gt;. Each output line ends in Environment.NewLine. An empty parent
        /// or child throws, which CompilePreset turns into null.
        /// </summary>
        private string MergePresets(string parent, string child, string space)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "MergePresets: Begining merging preset " + child + " as child for preset " + parent);

            StringReader sr = new StringReader(parent);
            List<string> parent_lines = new List<string>();
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                parent_lines.Add(line);
            }
            StringReader sr1 = new StringReader(child);
            List<string> child_lines = new List<string>();
            while ((line = sr1.ReadLine()) != null)
            {
                child_lines.Add(line);
            }
            StringWriter sw = new StringWriter();
            // The parent's last line is held back here and written after the child's lines.
            for (int i = 0; i < parent_lines.Count; i++)
            {
                if (i != parent_lines.Count - 1)
                {
                    sw.WriteLine(parent_lines[i]);
                }
            }
            // remove opening tag of preset
            child_lines.RemoveAt(0);
            foreach (string item in child_lines)
            {
                // The same prefix goes on every remaining child line, its last line included.
                // Indents add up: a grandchild merged earlier already carries its own prefix
                // inside the child's text.
                sw.WriteLine(space + item);
            }
            // With an empty parent the index here is -1, and the call throws.
            sw.WriteLine(parent_lines[parent_lines.Count - 1]);
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "MergePresets: Ending");
            return sw.ToString();
        }

        /// <summary>
        /// Inserts one row into the link table from the given Link. It returns an empty string on
        /// success or the exception message on failure, and nothing is written when the insert
        /// throws. The ids go into the command text in "N" form, while the semantic is passed as a
        /// parameter, with null stored as an empty string.
        /// </summary>
        public string AddPresetLink(Link link, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "AddPresetLink: Begining adding link with parent id " + link.ParentId.ToString()
                     + ", child id: " + link.ChildId.ToString() + " and semantic: " + link.Semantic);

            // An empty string is the success value; callers tell success from failure by comparing
            // the result against it.
            string resultMessage = "";
            try
            {
                using (var db = DbManager.CreateConnection(oemID))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "insert into link (PKLink, FKParent, FKChild, FKParentLink, Semantic, Context) values " +
                            "('" + link.LinkId.ToString("N") + "', " + "'" + link.ParentId.ToString("N") + "', " + "'" + link.ChildId.ToString("N") + "', " +
                            "'" + link.ParentLinkId.ToString("N") + "', " + "@semantic, " + "'" + link.Context.ToString("N") + "')";
                        cmd.Parameters.AddWithValue("@semantic", link.Semantic ?? "");
                        cmd.ExecuteNonQuery();
                    }
                    db.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "AddPresetLink: Exception - " + ex.Message);
                resultMessage = ex.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "AddPresetLink: Ending with return - " + resultMessage);
            return resultMessage;
        }

        /// <summary>
        /// Deletes every link tagged with contextId, together with any temporary preset that is a
        /// child of one of those links, in a single transaction. It returns an empty string on
        /// success, or the exception message. Presets without the IsTemporary flag are kept, even
        /// when their last link is removed.
        /// </summary>
        public string RemovePresetLinksByContext(Guid contextId, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "RemovePresetLinksByContext: Begining removing all preset links with context :" + contextId.ToString());
            string resultMessage = "";
            try
            {
                using (var db = DbManager.CreateConnection(oemID))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        // The transaction is set on the command, so both deletes are committed or
                        // rolled back together.
                        var tr = db.BeginTransaction();
                        cmd.Connection = db;
                        cmd.Transaction = tr;
                        try
                        {
                            // This delete must run first, because its subquery finds the children
                            // through the very links the next statement removes. Run in the other
                            // order, it would match nothing.
                            cmd.CommandText = "delete from preset where IsTemporary=1 and PKGuid in (select FKChild from link where Context='" + contextId.ToString("N") + "')";
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "delete from link where Context='" + contextId.ToString("N") + "'";
                            cmd.ExecuteNonQuery();
                            tr.Commit();
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                             Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
             "RemovePresetLinksByContext: Exception on bd operations - " + ex.Message);
                            // On failure neither delete is kept. The error is logged and its
                            // message is returned.
                            tr.Rollback();
                            resultMessage = ex.Message;
                        }
                    }
                    db.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "RemovePresetLinksByContext: Exception - " + ex.Message);
                // Errors outside the transaction block land here, for example a failure to open
                // the connection.
                resultMessage = ex.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "RemovePresetLinksByContext: Ending with return - " + resultMessage);
            return resultMessage;
        }

        /// <summary>
        /// Returns every link whose child is childId. Only ChildId, ParentId and Semantic are
        /// filled; the other Link properties are not set here. If reading fails, the links read so
        /// far are returned; if the query cannot start, the result is null.
        /// </summary>
        public Collection<Link> GetPresetLinksByChild(Guid childId, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetPresetLinksByChild: Begining get all links for child with id:" + childId.ToString());
            try
            {
                Collection<Link> links = new Collection<Link>();
                using (var db = DbManager.CreateConnection(oemID))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "select FKParent,Semantic from link where FKChild='" + childId.ToString("N") + "'";
                        var reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                // ChildId is taken from the argument rather than the row, because
                                // the query already filtered on it.
                                links.Add(new Link
                                {
                                    ChildId = childId,
                                    ParentId = Guid.Parse(reader[0].ToString()),
                                    Semantic = reader[1].ToString()
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "GetPresetLinksByChild: Exception getting db data - " + ex.Message);
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                    db.Close();
                }
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetPresetLinksByChild: Ending with return data");
                return links;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "GetPresetLinksByChild: Exception - " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetPresetLinksByChild: Ending with null return");
            return null;
        }

        /// <summary>
        /// Returns true when any parent of childId is a profile preset marked as not private
        /// (IsProfile=1 and IsPrivate=0). It reads the child's links, looks up each parent in turn,
        /// and stops at the first match. Any exception gives false, the same value as no match, so
        /// a caller cannot tell the two apart.
        /// </summary>
        public bool CheckForPublicParent(Guid childId, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "CheckForPublicParent: Begining checking if child:" + childId.ToString() + " has a public parent");
            bool result = false;
            try
            {
                using (var db = DbManager.CreateConnection(oemID))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "select FKParent,Semantic from link where FKChild='" + childId.ToString("N") + "'";
                        var reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                SQLiteCommand cmdPublic = db.CreateCommand();
                                // The stored parent key is parsed and written again in "N" form
                                // before it is compared. A value that does not parse throws, which
                                // ends the scan with false.
                                cmdPublic.CommandText = "select FKOwner from Preset where PKGuid='" + Guid.Parse(reader[0].ToString()).ToString("N") + "' and IsProfile=1 and IsPrivate=0";
                                // This inner reader runs while the outer reader is still open on
                                // the same connection. Only whether a row exists matters; FKOwner
                                // is never read.
                                var readerPublic = cmdPublic.ExecuteReader();
                                if (readerPublic.HasRows)
                                {
                                    readerPublic.Close();
                                    result = true;
                                    break;
                                }
                                cmdPublic.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "CheckForPublicParent: Exception when reading from db - " + ex.Message);
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                    db.Close();
                }
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "CheckForPublicParent: Ending with result " + result.ToString());
                return result;

            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "CheckForPublicParent: Exception - " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "CheckForPublicParent: Ending with null result " + result.ToString());
            // False here means the database could not be read, not that every parent is private.
            return result;
        }

        /// <summary>
        /// Returns the raw bytes of the file named by the "gui_path" app setting, found next to the
        /// service assembly the same way CompilePreset finds its semantics file. The whole file is
        /// read into memory. Any failure, such as a missing file, gives null.
        /// </summary>
        public Blob GetGuiArchive()
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetGuiArchive: Begining");
            try
            {
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                string filepath = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)) + "\\" + ConfigurationManager.AppSettings["gui_path"];
                // This log line is written before the file is read, so it can appear even when the
                // read then fails.
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetGuiArchive: Ending with return data");
                return new Blob { Data = File.ReadAllBytes(filepath) };
            }
            catch (Exception exc)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "GetGuiArchive: Exception when reading file data" + exc.Message);
                var message = exc.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetGuiArchive: Ending with null return");
            return null;
        }

        /// <summary>
        /// Returns the bytes of the zip file named after oemID, stored in a folder of the same name
        /// under a fixed base folder, after UtilOps.UpdateZipLicFile has run for that id. Any
        /// failure, including an oemID that resolves outside the base folder, gives null.
        /// </summary>
        public Blob GetOEMArchive(string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetOEMArchive: Begining");
            try
            {
                // The base folder lies under the machine-wide common application data folder, in a
                // subfolder whose name ends with the entry assembly's major version, so each major
                // version reads its own files. The trailing separator is kept for the check below.
                var baseFolder = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\");
                // Example: oemID "abc" gives base\abc\abc.zip. GetFullPath resolves any ".."
                // segments first, so a value made of enough ".." steps produces a path that no
                // longer starts with the base folder.
                var fileSource = Path.GetFullPath(baseFolder + oemID + "\\" + oemID + ".zip");
                // The comparison ignores case, as Windows paths do. Because baseFolder ends with a
                // separator, a sibling folder whose name only begins the same way does not pass.
                if (!fileSource.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Invalid OEM identifier.", "oemID");
                }
                // This call runs before the read, so the returned bytes include any change it
                // makes to the file; if it throws, the method returns null.
                UtilOps.UpdateZipLicFile(oemID, false);
                Blob result = new Blob();
                result.Data = File.ReadAllBytes(fileSource);
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetOEMArchive: Ending with return result");
                return result;
            }
            catch (Exception exc)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                 "GetOEMArchive: Exception when reading data");
                var message = exc.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                 "GetOEMArchive: Ending with null return");
            return null;
        }
    }
}
