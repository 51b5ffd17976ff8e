/*
 * Deletes rows that extra forms hold for a form record, following the form's actions and recursing
 * into forms those extra forms open. The deletion pass reads project metadata, runs SQL through
 * the given repository and report service, and reports success through the response Id. Alongside
 * it are three helpers: a serialization binder that rewrites namespace prefixes, a query-driven
 * check that decides whether an action may run, and raw Deflate compress and decompress helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Messages.Response;
using Tellera.Manager.Service.Models.Designer;
using TELLERA.Repository.Classes;


namespace Tellera.Manager.Service.ModelService
{
    public partial class Tools
    {
        /// <summary>
        /// Replaces the "Tellera.Octopus" prefix with "Tellera.Manager.Service" before resolving,
        /// so payloads that name types under the first prefix bind to types under the second.
        /// </summary>
        public sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                typeName = typeName.Replace("Tellera.Octopus", "Tellera.Manager.Service");
                assemblyName = assemblyName.Replace("Tellera.Octopus", "Tellera.Manager.Service");
                // Builds an assembly-qualified name, for example "Tellera.Manager.Service.X,
                // Tellera.Manager.Service". Type.GetType returns null when no such type exists.
                return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            }
        }

        /// <summary>
        /// Reports its outcome through response.Id. It sets 1 on success, including when the form
        /// is missing or has no matching actions, and 0 on an exception or a nested failure. With
        /// detailremove set, it skips actions whose ActionExtraType is 0 and always keys on id.
        /// </summary>
        public static FormResponse RemoveExtraFormData(int projectid, string formname, int userid, int id,
            DataTable detaillist, bool detailremove, string connection, Repository<OctopusItems> rpt)
        {
            // Id is left unset here and is only set on the paths that assign it explicitly.
            var response = new FormResponse()
            {
                DataTable = GetDefaultDataTable()
            };
            try
            {
                //kullanici bilgileri bul..
                var project = GetProjectID(projectid, false, userid, connection);
                var form = project.Detail.Forms.FirstOrDefault(_ => _.Name == formname);
                if (form != null)
                {
                    //tasarim  id bilgisi
                    var formType = rpt.GetByInt(
                        "select FormTypeID from OCTOPOD_FORM_TYPES WITH (NOLOCK) where ProjectID = " + project.ProjectID +
                        " and FormName = @FormName", false,
                        new Dictionary<string, object>() { { "FormName", form.Name } });
                    var actions =
                        project.Detail.Actions.Where(
                            _ => _.FormID == form.Name && _.Action.Equals("13") && _.ActionType.Equals("17"));
                    if (actions.Any())
                    {
                        foreach (var ac in actions)
                        {
                            var extraform = project.Detail.Forms.FirstOrDefault(_ => _.Name == ac.ActioOpenFormName);
                            if (extraform == null) continue;
                            if (detailremove && ac.ActionExtraType == 0)
                                continue;
                            // Lists the extra form's detail rows whose master is id. This table is
                            // passed down as detaillist when the method recurses.
                            var exdatatable =
                                ReportService.ReportResult(
                                    "Select UserDetailTableID from " + extraform.TableName +
                                    "_DETAIL WITH (NOLOCK) where MasterTableID = " + id, false, "", connection, userid)
                                    .ResultTable;
                            // Each lookup yields its own search string ("MasterID" or "FormKey")
                            // when a matching item exists. These strings are used as column names.
                            var master = project.Detail.Items.FirstOrDefault(_ => _.FieldUserName == "MasterID").FieldUserName;
                            var formkey =
                                project.Detail.Items.FirstOrDefault(_ => _.FieldUserName == "FormKey").FieldUserName;
                            // Extra type 0 or detailremove gives one pass keyed by id. Otherwise
                            // there is one pass per detaillist row, using column 0. Example: type
                            // 1, detailremove false, 3 rows gives 3 passes with those row values.
                            var loopvalue = ac.ActionExtraType == 0
                                ? 1
                                : detailremove
                                    ? 1
                                    : detaillist.Rows.Count;
                            for (int i = 0; i < loopvalue; i++)
                            {
                                var itemvalue = ac.ActionExtraType == 0
                                    ? id.ToString()
                                    : detailremove
                                        ? id.ToString()
                                        : detaillist.Rows[i][0].ToString();
                                long itemkey;
                                // Keys that do not parse as a number are skipped rather than
                                // failing the whole call.
                                if (!long.TryParse(itemvalue, out itemkey))
                                    continue;
                                var mastercol = " where " + master + " = " + itemkey + " and " + formkey + " = " +
                                                formType.ResultInt;
                                // Finds the extra form's row for this key. A result of 0 means no
                                // row matched, so nothing is deleted for this key.
                                var exvalue =
                                    rpt.GetByInt(
                                        "Select UserTableID from " + extraform.TableName + " WITH (NOLOCK) " +
                                        mastercol, false).ResultInt;
                                if (exvalue == 0)
                                    continue;
                                // In detailremove mode, the detail ids are reloaded for the
                                // matched extra row, replacing the table read before the loop.
                                if (detailremove)
                                {
                                    exdatatable =
                                        ReportService.ReportResult(
                                            "Select UserDetailTableID from " + extraform.TableName +
                                            "_DETAIL WITH (NOLOCK) where MasterTableID = " + exvalue, false, "",
                                            connection, userid).ResultTable;
                                }
                                //Ana Tabloyu Sil
                                var squery = "Delete from " + extraform.TableName + mastercol;
                                // A failed delete of the main row stops everything. The error is
                                // prefixed with the form's display name, and the method returns
                                // without setting Id.
                                var result = rpt.Delete(squery, false);
                                if (result.HasError)
                                {
                                    response.AddError(form.DisplayName + " " + result.Error);
                                    return response;
                                }
                                //File'ları sil
                                var fquery = "Delete from OCTOPOD_FILES Where ProjectID = " + projectid +
                                             " and FormName = '" + (extraform.Name ?? "").Replace("'", "''") +
                                             "' and  TableID = " + exvalue;
                                // The results of the file and detail deletes are not inspected, so
                                // a failure there does not stop the pass.
                                rpt.Delete(fquery, false);
                                var dwhere = " where MasterTableID = " + exvalue;
                                var dquery = "Delete from " + extraform.TableName + "_DETAIL" + dwhere;
                                rpt.Delete(dquery, false);

                                // Recurses into the opened form, using the deleted row's id and
                                // its detail ids, so nested extra forms are cleared depth-first.
                                // An Id of 0 from below copies its messages up and returns 0.
                                var extraresult = RemoveExtraFormData(projectid, ac.ActioOpenFormName, userid, exvalue, exdatatable, false,
                                    connection, rpt);
                                //alt tabloları silmesi için 
                                if (extraresult.Id == 0)
                                {
                                    foreach (RestResponseMessage rest in extraresult.MessageList)
                                    {
                                        response.AddError(rest.Message);
                                    }
                                    response.Id = 0;
                                    return response;
                                }
                            }
                        }
                    }
                }
                response.Id = 1;
                return response;
            }
            catch (Exception ex)
            {
                // Exceptions are logged through LogYaz and reported only as Id 0, with no message
                // added.
                LogYaz(ex.Message, connection, userid);
                response.Id = 0;
                return response;
            }
        }

        /// <summary>
        /// Returns false only when the query's first cell reads exactly "0". No rows, any other
        /// value, or an exception all allow the action. Example: a first cell of "1" returns true.
        /// </summary>
        public static bool ActionRunControl(int ProjeID, string formname, string query,
            Dictionary<string, string> formdata, int userid,
            string entdb, string connection)
        {
            try
            {
                var result = ReportService.GetQueryDataDataTable(ProjeID, formname, query, formdata, false, userid, entdb, connection);
                if (result.ResultTable.Rows.Count > 0)
                {
                    if (result.ResultTable.Rows[0][0].ToString() == "0")
                        return false;
                }
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }


        /// <summary>
        /// Produces raw Deflate data with no gzip or zlib header. Any exception, including null
        /// input, yields null.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            byte[] compressed = null;
            try
            {
                using (var output = new MemoryStream())
                {
                    // The Deflate stream must be disposed before output.ToArray(). Disposing it
                    // writes the final block, and reading earlier would give truncated data.
                    using (var dstream = new DeflateStream(output,
                                 CompressionMode.Compress))
                    {
                        dstream.Write(data, 0, data.Length);
                    }

                    compressed = output.ToArray();
                }

            }
            catch (Exception)
            {
            }
            return compressed;
        }


        /// <summary>
        /// Inflates raw Deflate data into a new array.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            byte[] decompressed = null;
            try
            {
                using (var output = new MemoryStream())
                {
                    using (var input = new MemoryStream(data))
                    {
                        using (var dstream = new DeflateStream(input,
                             CompressionMode.Decompress))
                        {
                            dstream.CopyTo(output);
                        }
                    }

                    decompressed = output.ToArray();
                }

            }
            catch (Exception)
            {
                // Input that is not valid Deflate is returned unchanged, so uncompressed bytes
                // pass through. Null input throws inside the try and comes back as null.
                decompressed = data;
            }
            return decompressed;
        }
    }
}
