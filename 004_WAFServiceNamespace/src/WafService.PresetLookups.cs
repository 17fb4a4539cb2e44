/*
 * Serves preset and licence lookups for the service. Every database call opens a SQLite connection
 * chosen by oemID through DbManager.CreateConnection. GetContextualPreset takes the root profile
 * from GetAbsoluteRootPreset and loads its tree with LoadPresetTree. It then follows
 * parent-to-child links, matching each next type GUID in the requested path, and falls back to
 * GetDefaultPresetByTypeGuid when the walk ends on the wrong type. GetPresetsByComponent picks
 * presets of one type using visibility and vendor flags, and GetCustomProfilesByComponent copies
 * its result into CustomPreset objects. The database lookups log on entry and exit, and most catch
 * exceptions, log them and return null or false instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text.RegularExpressions;
using ServiceClient;
using WAFServicePlugin;

namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        /// <summary>
        /// Resolves a path of type GUIDs to a preset by walking down from the root profile.
        /// Guids[0] stands for the root and is never compared; each step looks for a linked child
        /// whose TypeGuid equals the next GUID. For example, with Guids = [A, B, C], the walk finds
        /// a child of the root with type B, then a child of that with type C. If C is reached, it
        /// is returned. If the root has no child of type B, the walk stops at the root, the final
        /// check against C fails, and the default preset for type C is returned instead.
        /// </summary>
        public Preset GetContextualPreset(GuidPath path, string oemID)
        {
            // new StackFrame(true) captures this method's own frame so the log records its source
            // file and line; without debug symbols these come back as null and 0.
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetContextualPreset: Begining");

            try
            {
                // When no root profile exists this is null, and reading rootPreset.Id throws; the
                // outer catch turns that into the null result at the end.
                Preset rootPreset = GetAbsoluteRootPreset(oemID);
                PresetTreeData partialTree = LoadPresetTree(rootPreset.Id, oemID);
                Preset currentPreset = null;
                // Looks up the tree's own instance of the root, so the walk compares Ids against
                // objects from the same loaded tree as the links.
                foreach (Preset ecsPreset in partialTree.Presets)
                {
                    if (rootPreset.Id == ecsPreset.Id)
                    {
                        currentPreset = ecsPreset;
                        break;
                    }
                }
                // Index into path.Guids of the position currentPreset occupies; it starts at 0
                // because the root stands for the first GUID.
                int currentIndexInPath = 0;
                if (path.Guids != null)
                {
                    if (currentPreset != null)
                    {
                        // Stops one short of the end because each step consumes Guids[index + 1];
                        // a path with one GUID makes no steps and leaves the root as the
                        // candidate.
                        while (currentIndexInPath < (path.Guids.Count - 1))
                        {
                            bool foundNext = false;
                            // Links are scanned in the order the tree holds them, and the first
                            // child with a matching type wins, so a preset with several children
                            // of one type always resolves to the first one found.
                            foreach (Link link in partialTree.Links)
                            {
                                if (link.ParentId == currentPreset.Id)
                                {
                                    foreach (Preset ecsPreset in partialTree.Presets)
                                    {
                                        if (ecsPreset.Id == link.ChildId && ecsPreset.TypeGuid == path.Guids[currentIndexInPath + 1])
                                        {
                                            currentPreset = ecsPreset;
                                            currentIndexInPath++;
                                            foundNext = true;
                                            break;
                                        }
                                    }
                                }
                                // Leaves the link scan as soon as a step is taken, so the while
                                // loop starts scanning again from the new current preset rather
                                // than from the old parent's remaining links.
                                if (foundNext)
                                    break;
                            }
                            // A dead end ends the walk early, leaving currentPreset at the deepest
                            // preset matched so far.
                            if (!foundNext)
                                break;
                        }
                    }
                    // Only a walk that ended on the last requested type counts as a contextual
                    // match; a partial walk falls through to the type default below.
                    if (currentPreset.TypeGuid == path.Guids[path.Guids.Count - 1])
                    {
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetContextualPreset: Ending - found preset with id:" + currentPreset.Id.ToString());
                        return currentPreset;
                    }
                    else
                    {
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetContextualPreset: Ending with GetDefaultPresetByTypeGuid call for id:" + path.Guids[path.Guids.Count - 1].ToString());
                        // Fallback: the default preset for the last type in the path, independent
                        // of the tree that was walked.
                        return GetDefaultPresetByTypeGuid(path.Guids[path.Guids.Count - 1], oemID);
                    }
                }
                else
                {
                    // With no GUID list at all, the tree's copy of the root profile is the answer.
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetContextualPreset: Ending - return currentPreset with id: " + currentPreset.Id.ToString());
                    return currentPreset;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetContextualPreset: Exception - " + ex.Message);
                string errMsg = ex.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetContextualPreset: Ending with null result");
            return null;
        }

        /// <summary>
        /// Finds the single default profile that serves as the tree root, preferring a
        /// vendor-defined one and using a non-vendor one only when no vendor row exists.
        /// </summary>
        private Preset GetAbsoluteRootPreset(string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetAbsoluteRootPreset: Begining");
            try
            {
                Preset preset = null;
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        // limit 1 without an order by means that if several rows match, SQLite
                        // decides which one is returned.
                        command.CommandText = "select PKGuid,Data,IsPrivate,IsProfile,FileTimeLastSave,FKOwner,TypeGuid,Usage,PresetName from preset where IsProfile=1 and IsDefault=1 and IsVendor=1 limit 1";

                        SQLiteDataReader reader = command.ExecuteReader();
                        // Set as soon as a vendor row is read, before parsing. A vendor row that
                        // fails to parse therefore still blocks the non-vendor query, and the
                        // method ends with preset null.
                        bool foundVendorPreset = false;
                        if (reader.Read())
                        {
                            foundVendorPreset = true;
                            try
                            {
                                // FileTimeLastSave holds a Windows file time (100 ns ticks since
                                // 1601 UTC), hence FromFileTimeUtc. IsDefault and IsVendor are not
                                // read into the object even though the query filters on them.
                                preset = new Preset
                                {
                                    Id = Guid.Parse(reader[0].ToString()),
                                    Data = reader[1].ToString(),
                                    IsPrivate = Convert.ToBoolean(reader[2]),
                                    IsProfile = Convert.ToBoolean(reader[3]),
                                    LastSave = DateTime.FromFileTimeUtc(Convert.ToInt64(reader[4])),
                                    Owner = Guid.Parse(reader[5].ToString()),
                                    TypeGuid = Guid.Parse(reader[6].ToString()),
                                    Usage = Convert.ToInt32(reader[7]),
                                    Name = reader[8].ToString()
                                };
                            }
                            catch (Exception readerEx)
                            {
                                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetAbsoluteRootPreset: Exception reading vendor preset from DB - " + readerEx.Message);
                            }
                        }

                        if (!foundVendorPreset)
                        {
                            // The first reader has to be closed before the same command runs a
                            // second query on this connection.
                            reader.Close();

                            command.CommandText = "select PKGuid,Data,IsPrivate,IsProfile,FileTimeLastSave,FKOwner,TypeGuid,Usage,PresetName from preset where IsProfile=1 and IsDefault=1 and IsVendor=0 limit 1";

                            reader = command.ExecuteReader();
                            if (reader.Read())
                            {
                                try
                                {
                                    preset = new Preset
                                    {
                                        Id = Guid.Parse(reader[0].ToString()),
                                        Data = reader[1].ToString(),
                                        IsPrivate = Convert.ToBoolean(reader[2]),
                                        IsProfile = Convert.ToBoolean(reader[3]),
                                        LastSave = DateTime.FromFileTimeUtc(Convert.ToInt64(reader[4])),
                                        Owner = Guid.Parse(reader[5].ToString()),
                                        TypeGuid = Guid.Parse(reader[6].ToString()),
                                        Usage = Convert.ToInt32(reader[7]),
                                        Name = reader[8].ToString()
                                    };
                                }
                                catch (Exception readerEx)
                                {
                                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetAbsoluteRootPreset: Exception reading non vendor preset from DB - " + readerEx.Message);
                                }
                            }
                        }
                        // Closes whichever reader is current: the vendor one, or the non-vendor
                        // one opened by the fallback.
                        reader.Close();
                    }
                    connection.Close();
                }
                // If neither query produced a preset, preset.Id throws here; the catch logs it and
                // the method returns null.
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetAbsoluteRootPreset: Ending with returning preset with id: " + preset.Id.ToString());
                return preset;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetAbsoluteRootPreset: Exception - " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetAbsoluteRootPreset: Ending with null return");
            return null;
        }

        /// <summary>
        /// Lists presets of one component type visible to the requesting user. The printer argument
        /// is not used in this body. considerVendorDefinedPresets takes precedence over
        /// isVendorMode. Temporary presets are always excluded.
        /// </summary>
        public Collection<Preset> GetPresetsByComponent(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPresetsByComponent: Begining getting presets for component: " + request.ComponentId.ToString() + " and user: " + request.User.Id.ToString());
            try
            {
                Collection<Preset> presets = new Collection<Preset>();
                // The owner filter uses the id looked up from the user's name and domain, not
                // request.User.Id, which only appears in the log line.
                Guid userId = GetUserId(request.User.Name, request.User.Domain, oemID);
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        if (considerVendorDefinedPresets)
                        {
                            // Vendor presets are added even when private to another owner, and
                            // every default profile is hidden, whether vendor or not.
                            command.CommandText = "select Data,PKGuid,IsDefault,FileTimeLastSave,PresetName,IsPrivate,IsVendor from preset where TypeGuid=@typeGuid and IsTemporary=0 and (IsPrivate=0 or FKOwner=@owner or IsVendor=1) and not(IsProfile=1 and IsDefault=1)";
                        }
                        else if (isVendorMode)
                        {
                            // Vendor mode applies no profile exclusion, so vendor default profiles
                            // are listed along with the rest.
                            command.CommandText = "select Data,PKGuid,IsDefault,FileTimeLastSave,PresetName,IsPrivate,IsVendor from preset where TypeGuid=@typeGuid and IsTemporary=0 and (IsPrivate=0 or FKOwner=@owner) ";
                        }
                        else
                        {
                            // Ordinary mode hides only profiles that are both vendor and default.
                            command.CommandText = "select Data,PKGuid,IsDefault,FileTimeLastSave,PresetName,IsPrivate,IsVendor from preset where TypeGuid=@typeGuid and IsTemporary=0 and (IsPrivate=0 or FKOwner=@owner) and not(IsProfile=1 and IsVendor=1 and IsDefault=1) ";
                        }
                        // The "N" format gives 32 hex digits without hyphens, which has to match
                        // how PKGuid, TypeGuid and FKOwner are stored for the comparisons to hit.
                        command.Parameters.AddWithValue("@typeGuid", request.ComponentId.ToString("N"));
                        command.Parameters.AddWithValue("@owner", userId.ToString("N"));

                        SQLiteDataReader reader = command.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                // Only the selected columns are mapped; TypeGuid, IsProfile, Owner
                                // and Usage stay as the Preset object leaves them.
                                presets.Add(new Preset
                                {
                                    Data = reader[0].ToString(),
                                    Id = Guid.Parse(reader[1].ToString()),
                                    IsDefault = Convert.ToBoolean(reader[2]),
                                    IsPrivate = Convert.ToBoolean(reader[5]),
                                    IsVendor = Convert.ToBoolean(reader[6]),
                                    LastSave = DateTime.FromFileTimeUtc(Convert.ToInt64(reader[3])),
                                    Name = reader[4].ToString()
                                });
                                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPresetsByComponent: found preset with id: " + presets[presets.Count - 1].Id.ToString() + " and name: " + presets[presets.Count - 1].Name);
                            }
                        }
                        catch (Exception readerEx)
                        {
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPresetsByComponent: Exception reading preset from bd - " + readerEx.Message);
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                    connection.Close();
                }
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPresetsByComponent: Ending with returning " + presets.Count.ToString() + " presets");
                return presets;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPresetsByComponent: Exception - " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPresetsByComponent: Ending with null return");
            return null;
        }

        /// <summary>
        /// Same selection as GetPresetsByComponent, copied into CustomPreset with LastSave turned
        /// back into a file time value. TypeGuid and IsProfile are copied from presets that
        /// GetPresetsByComponent never fills.
        /// </summary>
        public Collection<CustomPreset> GetCustomProfilesByComponent(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetCustomProfilesByComponent: Begining getting presets for component: " + request.ComponentId.ToString() + " and user: " + request.User.Id.ToString());

            try
            {
                Collection<Preset> presets = GetPresetsByComponent(request, oemID, considerVendorDefinedPresets, printer, isVendorMode);
                Collection<CustomPreset> customPresets = new Collection<CustomPreset>();
                // A null from the inner lookup yields an empty collection, so callers cannot tell
                // a failed query from a type with no presets.
                if (presets != null && presets.Count > 0)
                {
                    foreach (Preset preset in presets)
                    {
                        customPresets.Add(new CustomPreset
                        {
                            Id = preset.Id,
                            IsDefault = preset.IsDefault,
                            IsPrivate = preset.IsPrivate,
                            IsProfile = preset.IsProfile,
                            IsVendor = preset.IsVendor,
                            LastSave = preset.LastSave.ToFileTimeUtc(),
                            Name = preset.Name,
                            TypeGuid = preset.TypeGuid
                        });
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPresetsByComponent: found preset with id: " + customPresets[customPresets.Count - 1].Id.ToString() + " and name: " + customPresets[customPresets.Count - 1].Name);
                    }
                }
                return customPresets;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetCustomProfilesByComponent: Exception - " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetCustomProfilesByComponent: Ending with null return");
            return null;
        }

        /// <summary>
        /// Returns the Data of each preset linked under parentId that has the given type. Only Data
        /// is filled in, so the returned Preset objects carry no Id or flags.
        /// </summary>
        public Collection<Preset> GetChildByComponent(Guid parentId, Guid childComponentId, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetChildByComponent: Begining getting all children with type id: " + childComponentId.ToString() + " of the parent preset with id: " + parentId.ToString());
            try
            {
                Collection<Preset> presets = new Collection<Preset>();
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        // The subquery resolves the parent's children through the link table.
                        // distinct collapses children with identical Data into one entry, so the
                        // count can be lower than the number of linked children.
                        command.CommandText = "select distinct Data from preset where PKGuid in (select FKChild from link where FKParent=@parentId) and TypeGuid=@typeGuid";
                        command.Parameters.AddWithValue("@parentId", parentId.ToString("N"));
                        command.Parameters.AddWithValue("@typeGuid", childComponentId.ToString("N"));

                        SQLiteDataReader reader = command.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                presets.Add(new Preset { Data = reader[0].ToString() });
                            }
                        }
                        catch (Exception readerEx)
                        {
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetChildByComponent: Exception reading data - " + readerEx.Message);
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                    connection.Close();
                }
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetChildByComponent: Ending with returning " + presets.Count.ToString() + " presets");
                return presets;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetChildByComponent: Exception - " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetChildByComponent: Ending with null return");
            return null;
        }

        /// <summary>
        /// Rewrites every IsDefault element that reads true, in any letter case, to the requested
        /// value. For example, "&lt;IsDefault&gt;TRUE&lt;/IsDefault&gt;" with flagValue false
        /// becomes "&lt;IsDefault&gt;false&lt;/IsDefault&gt;". Elements already false are left as
        /// they are, so passing true can only normalise case and never sets a false flag.
        /// </summary>
        private string SetDefaultFlag(string input, bool flagValue)
        {
            return Regex.Replace(input, "<IsDefault>true</IsDefault>", "<IsDefault>" + (flagValue ? "true" : "false") + "</IsDefault>", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Loads the preset tree rooted at rootId through GetPresetTree on a fresh connection;
        /// GetContextualPreset relies on its Presets and Links lists.
        /// </summary>
        public PresetTreeData LoadPresetTree(Guid rootId, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetTree: Begining loading preset tree for id: " + rootId.ToString());
            // Runs outside the try block, so anything it throws reaches the caller instead of
            // producing the logged null result.
            TryAddOAuthDefaults(oemID);
            try
            {
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    // The using disposes the connection as soon as GetPresetTree returns, so the
                    // returned tree is used after its connection is gone.
                    return GetPresetTree(connection, rootId);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadPresetTree: Exception when reading links from db - " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetTree: Ending with null return");
            return null;
        }

        /// <summary>
        /// Delegates to Licensing and passes the current logging settings so that component logs
        /// the same way.
        /// </summary>
        public DateTime GetExpirationDate(string oemID)
        {
            return Licensing.GetExpirationDate(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        /// <summary>
        /// Reports whether the License table's first row has a ManualActivationStartDate. A NULL
        /// column reads as DBNull, whose ToString is empty, so it yields false. With no rows, Read
        /// returns false and reading dr[0] throws, which the catch also turns into false.
        /// </summary>
        public bool IsManualActivationStarted(string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsManualActivationStarted: Begining");
            try
            {
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "select ManualActivationStartDate from License";

                        SQLiteDataReader dr = command.ExecuteReader();
                        // Only the first row is examined; any further rows in License are ignored.
                        dr.Read();
                        if (dr[0] != null && dr[0].ToString() != String.Empty)
                        {
                            dr.Close();
                            connection.Close();
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsManualActivationStarted: After closing not null reader");
                            return true;
                        }
                        else
                        {
                            dr.Close();
                            connection.Close();
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsManualActivationStarted: After closing null reader");
                            return false;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "IsManualActivationStarted - exception "+ex.Message);
            }
            // Reached only after an exception, so a failed query reports manual activation as not
            // started.
            return false;
        }

        /// <summary>
        /// Delegates to Licensing together with the logging settings; this method adds no error
        /// handling of its own.
        /// </summary>
        public DateTime GetManualActivationStartDate(string oemID)
        {
            return Licensing.GetManualActivationStartDate(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        /// <summary>
        /// Delegates to Licensing like GetManualActivationStartDate, passing the same logging
        /// settings.
        /// </summary>
        public DateTime GetReactivationStartDate(string oemID)
        {
            return Licensing.GetReactivationStartDate(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }
    }
}
