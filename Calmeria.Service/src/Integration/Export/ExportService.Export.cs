/*
 * Writes export rows as XML in two ways. The first streams through an XmlWriter, walking the
 * configured tree of format nodes once per row. The second fills a prepared XmlDocument: it clones
 * one repeating group element per row, then appends text to the n-th occurrence of each field tag.
 * Both paths dispatch on the setup's SetupType letter (P, C, F, L, A) to type-specific value
 * getters. The XmlDocument path reads the shared _selectedIdList of format nodes, resolves nodes
 * with FindNodeInList, and leaves the number of rows written in _transCount. Finished text reaches
 * disk through AddToFile, which picks the file mode from ExportFileAction and the encoding from
 * CreateStreamWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Integration.Import;

namespace Calmeria.Service.Integration.Export
{
	public partial class ExportService : IntegrationBase
	{
		/// <summary>
		/// objListe has to be a List&lt;IExportCargo&gt; or a List&lt;VariousExportCargo&gt;, the
		/// two types ConvertObjectListToIExportCargoes accepts. Rows are streamed one after another
		/// into the writer's current element.
		/// </summary>
		private void WriteXmlDataToFile(ManualExportCargo mec, ExportSetupCargo esc, XmlWriter writer, object objListe, ExportSetupXMLFormatCargo rootNode)
		{
			// Konverter an input object til IExportCargo-liste for å fjerne behovet for å ha flere metoder som gjør egentlig det samme.
			List<IExportCargo> exportList = ConvertObjectListToIExportCargoes(objListe);
			// The counter is raised before each call, so row numbers start at 1. This matches the
			// count + 1 the XmlDocument path passes to the same value getters.
			var i = 0;
			foreach (var row in exportList)
			{
				i++;
				WriteXmlRow(mec, esc, writer, row, rootNode, i);
			}
		}

		/// <summary>
		/// Only the children of rootNode are written; no element for rootNode itself is opened
		/// here. Every field of one row therefore lands in whatever element the writer currently
		/// has open.
		/// </summary>
		private void WriteXmlRow(ManualExportCargo mec, ExportSetupCargo esc, XmlWriter writer, IExportCargo row, ExportSetupXMLFormatCargo rootNode, int rowCount)
		{
			// Skriver ALLTID over alle current children for noden.
			foreach (var child in rootNode.Children)
			{
				WriteXmlField(child, mec, esc, writer, row, rowCount);
			}
		}

		/// <summary>
		/// XmlNodeTypeID 1 is a group that recurses into its children, and 2 is a leaf field
		/// element. A node with any other type id writes nothing at all.
		/// </summary>
		private void WriteXmlField(ExportSetupXMLFormatCargo node, ManualExportCargo mec, ExportSetupCargo esc, XmlWriter writer, IExportCargo row, int rowCount)
		{
			if (node.XmlNodeTypeID == 1)
			{
				WriteXmlGroupElement(node, mec, esc, writer, row, rowCount);
			}
			// Node.FieldId 1001 => Custom content, Node.FieldId 1002 => Date NOW
			else if (node.XmlNodeTypeID == 2)
			{
				// The element is opened and closed whatever happens inside it, so a field with no
				// value still produces an empty element.
				writer.WriteStartElement(node.XmlFieldName);
				// A 1001 node with an empty FieldValue fails this test and is not 1002 either. It
				// falls through to WriteXmlFieldValue as an ordinary field with FieldID 1001.
				if (!string.IsNullOrEmpty(node.FieldValue) && node.FieldID == 1001)
				{
					writer.WriteString(node.FieldValue);
				}
				else if (node.FieldID == 1002)
				{
					if (string.IsNullOrEmpty(node.Format))
					{
						// The default format is stored on the node itself, so later rows and later
						// uses of the same node reuse it without reading the settings again.
						node.Format = SupportLibrary.ApplikasjonsInnstillinger.WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
					}
					// The current time is first turned into a string with the default culture,
					// then reshaped by ApplyRowFieldFormat using node.Format.
					var formattedVal = ApplyRowFieldFormat(DateTime.Now.ToString(), node.Format, null, null);
					writer.WriteString(formattedVal);
				}
				else
				{
					WriteXmlFieldValue(node, mec, esc, writer, row, rowCount);
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// SetupType is a string compared against enum member names. A type not listed here writes
		/// nothing, which leaves the surrounding element empty. Type A is served only by the
		/// XmlDocument path in WriteDataToXmlRecords.
		/// </summary>
		private void WriteXmlFieldValue(ExportSetupXMLFormatCargo node, ManualExportCargo mec, ExportSetupCargo esc, XmlWriter writer, IExportCargo row, int rowCount)
		{
			// Generell funksjonalitet: Metodene under gjør i hovedsak nøyaktig det samme. Men har litt forskjellige måter å hente ut data på
			if (esc.SetupType == ExportTypeEnum.P.ToString())
			{
				WriteFieldProduction(node, mec, esc, writer, row, rowCount);
			}
			else if (esc.SetupType == ExportTypeEnum.C.ToString())
			{
				WriteFieldCostCenter(node, mec, esc, writer, row, rowCount);
			}
			else if (esc.SetupType == ExportTypeEnum.F.ToString())
			{
				WriteFieldAbsence(node, mec, esc, writer, row, rowCount);
			}
			else if (esc.SetupType == ExportTypeEnum.L.ToString())
			{
				WriteFieldMustering(node, mec, esc, writer, row, rowCount);
			}
			else if (esc.SetupType == ExportTypeEnum.A.ToString())
			{
				throw new NotSupportedException("Export type A should never occur and is not supported by WriteXmlField using XmlWriter");
			}
		}

		/// <summary>
		/// Calls WriteXmlField and is called back by it, so nesting depth follows the format tree.
		/// The same row and row number are passed down to every level.
		/// </summary>
		private void WriteXmlGroupElement(ExportSetupXMLFormatCargo node, ManualExportCargo mec, ExportSetupCargo esc, XmlWriter writer, IExportCargo row, int rowCount)
		{
			writer.WriteStartElement(node.XmlFieldName);
			foreach (var child in node.Children)
			{
				WriteXmlField(child, mec, esc, writer, row, rowCount);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// FieldID 102 takes a value entered for the manual export, looked up by the node's
		/// FieldOrderID, and never touches the row. Any other field casts the row to
		/// VariousExportCargo, which throws InvalidCastException if the list held another cargo
		/// type.
		/// </summary>
		private void WriteFieldMustering(ExportSetupXMLFormatCargo node, ManualExportCargo mec, ExportSetupCargo esc, XmlWriter writer, IExportCargo row, int rowCount)
		{
			if (node.FieldID == 102)
			{
				var clbDetailString = GetExportUserInputValuebyFieldKey(mec, node.FieldOrderID);
				writer.WriteValue(clbDetailString);
				return;
			}
			var musteringExport = (VariousExportCargo)row;
			var val = GetFormattedValueForXmlFromExportByFieldId(esc, node, musteringExport, rowCount);
			// A null value is skipped, leaving the element opened by WriteXmlField empty.
			if (val != null)
			{
				writer.WriteValue(val);
			}
		}

		/// <summary>
		/// Same shape as the mustering writer, but the row must be an AbsenceExportCargo. The value
		/// getter also receives false plus the setup's HasPercentColumn and UseActualPercentage
		/// flags.
		/// </summary>
		private void WriteFieldAbsence(ExportSetupXMLFormatCargo node, ManualExportCargo mec, ExportSetupCargo esc, XmlWriter writer, IExportCargo row, int rowCount)
		{
			if (node.FieldID == 102)
			{
				var clbDetailString = GetExportUserInputValuebyFieldKey(mec, node.FieldOrderID);
				writer.WriteValue(clbDetailString);
				return;
			}
			var absenceExport = (AbsenceExportCargo)row;
			var val = GetFormattedValueForXmlAbsenceDataByFieldId(esc, node, absenceExport, rowCount, false, esc.HasPercentColumn, esc.UseActualPercentage);
			if (val != null)
			{
				writer.WriteValue(val);
			}
		}

		/// <summary>
		/// Same shape as the mustering writer; the row is cast to VariousExportCargo and read by
		/// the cost-center value getter.
		/// </summary>
		private void WriteFieldCostCenter(ExportSetupXMLFormatCargo node, ManualExportCargo mec, ExportSetupCargo esc, XmlWriter writer, IExportCargo row, int rowCount)
		{
			if (node.FieldID == 102)
			{
				var clbDetailString = GetExportUserInputValuebyFieldKey(mec, node.FieldOrderID);
				writer.WriteValue(clbDetailString);
				return;
			}
			var costCenterExport = (VariousExportCargo)row;
			var val = GetFormattedValueForXmlFromCostCenterExportByFieldId(esc, node, costCenterExport, rowCount);
			if (val != null)
			{
				writer.WriteValue(val);
			}
		}

		/// <summary>
		/// Besides user input (102), production setups have field 112, which comes from _lopenummer
		/// rather than from the row.
		/// </summary>
		private void WriteFieldProduction(ExportSetupXMLFormatCargo node, ManualExportCargo mec, ExportSetupCargo esc, XmlWriter writer, IExportCargo row, int rowCount)
		{
			if (node.FieldID == 102)
			{
				var clbDetailString = GetExportUserInputValuebyFieldKey(mec, node.FieldOrderID);
				writer.WriteValue(clbDetailString);
				return;
			}
			// _lopenummer is formatted with no format arguments, so every row written in one run
			// gets the same value.
			if (node.FieldID == 112)
			{
				//received counter value formatted
				string newVal = ApplyRowFieldFormat(_lopenummer, null, null, null);
				writer.WriteValue(newVal);
				return;
			}
			var productionExport = (VariousExportCargo)row;
			var val = GetFormattedValueForXmlFromProductionExportByFieldId(esc, node, productionExport, rowCount);
			writer.WriteValue(val);
		}

		/// <summary>
		/// Fills a template XmlDocument. The first data-bearing node in _selectedIdList marks the
		/// fields of one row; its parent is the group to repeat, and the grandparent is the
		/// container that receives the copies. Example: if that field has FieldOrderID 7, its
		/// parent 4 is tag "Line" and 4's parent is "Lines". Three rows then give three Line
		/// elements under the first Lines element, each filled by index. If every node is a 1001,
		/// 1002 or 1003 field, nothing is changed.
		/// </summary>
		public void WriteDataToXmlRecords(ManualExportCargo mec, ExportSetupCargo esc, object objListe, XmlDocument xmlDoc, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { mec, esc, objListe, xmlDoc, transaction });

			// Uses the caller's transaction when one is given; otherwise a new one is obtained
			// here and finalized in the finally block.
			ITransactionHelper trHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				var fieldOrderID = -1;
				// 1) Finnes grupper?
				foreach (ExportSetupXMLFormatCargo item in _selectedIdList)
				{
					// 1001, 1002 and 1003 are skipped because they are fixed content, not per-row
					// data. They cannot identify the repeating group.
					if (item.FieldID != 1002 && item.FieldID != 1001 && item.FieldID != 1003)
					{
						fieldOrderID = item.FieldOrderID;
						break;
					}
				}
				// 2) Grupper funnet
				if (fieldOrderID > -1)
				{
					// Walks up two levels from the first data field. The FindNodeInList calls
					// assume both parent and grandparent exist in the format list.
					var item = FindNodeInList(fieldOrderID);
					var parentId = item.ParentFieldOrderID; // ID for gruppen som skal repeteres.
					var obj = FindNodeInList(parentId);
					var child1XmlFieldName = obj.XmlFieldName; // TAG for gruppen som skal repeteres.

					var parentXmlFieldName = FindNodeInList(obj.ParentFieldOrderID).XmlFieldName; // TAG for forelder til gruppen som skal repeteres.

					// XmlDocument-bruk endres ikke inn i XmlWriter-bruk ettersom det er for mye funksjonalitet og kode som encapsuler dette her.
					// Det må ROBUST refaktorering til for å endre på dette.
					var exportList = ConvertObjectListToIExportCargoes(objListe);

					var countList = 0;
					if (exportList != null)
						countList = exportList.Count;

					if (esc.SetupType == ExportTypeEnum.P.ToString())
					{
						// Replicating only happens when there are rows and the parent really is a
						// group (type 1); otherwise the template is left untouched.
						if (countList > 0 && obj.XmlNodeTypeID == 1)
						{
							// Unwanted children are removed from the single template group before
							// cloning, so none of the copies carry them.
							RemoveDateChildNodes(parentId, xmlDoc, esc);
							this.ReplicateFieldListGroup(xmlDoc, child1XmlFieldName, parentXmlFieldName, countList);
							this.AddDatatoReplicatedTagsProduction(mec, esc, exportList, xmlDoc, obj.FieldOrderID, trHelper);
						}
					}
					else if (esc.SetupType == ExportTypeEnum.C.ToString())
					{
						if (countList > 0 && obj.XmlNodeTypeID == 1)
						{
							RemoveDateChildNodes(parentId, xmlDoc, esc);
							this.ReplicateFieldListGroup(xmlDoc, child1XmlFieldName, parentXmlFieldName, countList);
							this.AddDatatoReplicatedTagsCostCenter(mec, esc, exportList, xmlDoc, obj.FieldOrderID, trHelper);
						}
					}
					else if (esc.SetupType == ExportTypeEnum.F.ToString())
					{
						if (countList > 0 && obj.XmlNodeTypeID == 1)
						{
							// Absence setups skip RemoveDateChildNodes and keep every child of the
							// template group.
							this.ReplicateFieldListGroup(xmlDoc, child1XmlFieldName, parentXmlFieldName, countList);
							this.AddDatatoReplicatedTagsAbsence(mec, esc, exportList, xmlDoc, obj.FieldOrderID, trHelper);
						}
					}
					else if (esc.SetupType == ExportTypeEnum.L.ToString())
					{
						if (countList > 0 && obj.XmlNodeTypeID == 1)
						{
							RemoveDateChildNodes(parentId, xmlDoc, esc);
							this.ReplicateFieldListGroup(xmlDoc, child1XmlFieldName, parentXmlFieldName, countList);
							this.AddDatatoReplicatedTagsMustering(mec, esc, exportList, xmlDoc, obj.FieldOrderID, trHelper);
						}
					}
					else if (esc.SetupType == ExportTypeEnum.A.ToString())
					{
						// Schema-time rows are not converted. objListe must be a
						// List<SchematimeExportCargo> or this cast throws. No transaction is
						// passed on for this type.
						var schematimeExportList = (List<SchematimeExportCargo>)objListe;
						var countSchematimeExportList = schematimeExportList.Count;
						if (countSchematimeExportList > 0 && obj.XmlNodeTypeID == 1)
						{
							this.ReplicateFieldListGroup(xmlDoc, child1XmlFieldName, parentXmlFieldName, countSchematimeExportList);
							this.AddDatatoReplicatedTagsSchema(mec, esc, schematimeExportList, xmlDoc, obj.FieldOrderID);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The error is logged, then rethrown with its original stack; the finally block
				// still runs before it leaves.
				this.Logingformat("", " Error occured while writing data to file in Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR);
				Log.TraceCatch(ex);
				throw;
			}
			finally
			{
				if (transaction == null)
					trHelper.FinalizeTransaction();
			}

			Log.TraceExit();
		}

		/// <summary>
		/// A List&lt;IExportCargo&gt; is returned as the same instance, while a
		/// List&lt;VariousExportCargo&gt; is copied into a new list. Any other object, including
		/// lists of other cargo types, gives null, because List&lt;T&gt; is not covariant.
		/// </summary>
		private static List<IExportCargo> ConvertObjectListToIExportCargoes(object objListe)
		{
			List<IExportCargo> exportList = null;
			var iecList = objListe as List<IExportCargo>;
			if (iecList != null)
			{
				exportList = iecList;
			}
			else
			{
				var vecList = objListe as List<VariousExportCargo>;
				if (vecList != null)
				{
					exportList = new List<IExportCargo>(vecList);
				}
			}
			return exportList;
		}

		/// <summary>
		/// Removes summary-related fields from the first element of the repeating group. With
		/// SumLevel 1, fields 6 and 7 are removed; with SumLevel 0, field 5 is removed; any other
		/// SumLevel removes nothing. Only L, C and P setups set these ids. For other types all
		/// three stay 0, so only a field with FieldID 0 would match.
		/// </summary>
		private void RemoveDateChildNodes(int parentId, XmlDocument xmlDoc, ExportSetupCargo esc)
		{
			Log.TraceEntry(new object[] { parentId, xmlDoc, esc });

			try
			{
				var timeTransPlanned = 0;
				var timeTransExecuted = 0;
				var totalLoadTime = 0;
				if (esc.SetupType == ExportTypeEnum.L.ToString() ||
					esc.SetupType == ExportTypeEnum.C.ToString() ||
					esc.SetupType == ExportTypeEnum.P.ToString())
				{
					timeTransPlanned = 6;
					timeTransExecuted = 7;
					totalLoadTime = 5;
				}
				var child1XmlFieldName = FindNodeInList(parentId).XmlFieldName;
				// Tags are searched across the whole document, and index 0 is taken, so the first
				// group element is the one edited.
				var dateNodeList = xmlDoc.GetElementsByTagName(child1XmlFieldName);
				if (esc.SumLevel == 1)
				{
					foreach (var child in _selectedIdList)
					{
						if ((parentId == child.ParentFieldOrderID) && (child.XmlNodeTypeID == 2))
						{
							if (child.FieldID == timeTransPlanned || child.FieldID == timeTransExecuted)
							{
								var tempList = xmlDoc.GetElementsByTagName(child.XmlFieldName);
								if (tempList.Count > 0)
								{
									// Only the first element with the field's tag is removed. It
									// must be a direct child of the first group element, or
									// RemoveChild throws.
									dateNodeList[0].RemoveChild(tempList[0]);
								}
							}
						}
					}
				}
				else if (esc.SumLevel == 0)
				{
					foreach (var child in _selectedIdList)
					{
						if ((parentId == child.ParentFieldOrderID) && (child.XmlNodeTypeID == 2) && (child.FieldID == totalLoadTime))
						{
							var tempList = xmlDoc.GetElementsByTagName(child.XmlFieldName);
							if (tempList.Count > 0)
							{
								dateNodeList[0].RemoveChild(tempList[0]);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.Logingformat("", " Error occured while RemoveDateChildNodes in Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR);
				Log.TraceCatch(ex);
				throw;
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Fills one replicated group per schema row. The n-th occurrence of a field tag in the
		/// document belongs to row n, counted from 0.
		/// </summary>
		private void AddDatatoReplicatedTagsSchema(ManualExportCargo man, ExportSetupCargo esc, IEnumerable<SchematimeExportCargo> schematimeExportList, XmlDocument xmlDoc, int childId)
		{
			var count = 0;
			// _transCount reads 0 while filling runs and is set to the row count only at the end.
			_transCount = 0;
			foreach (var schematimeExport in schematimeExportList)
			{
				foreach (var item in _selectedIdList)
				{
					if (childId == item.ParentFieldOrderID && item.XmlNodeTypeID == 2)
					{
						if (item.FieldID != 1002 && item.FieldID != 1001 && item.FieldID != 1003)
						{
							if (item.FieldID == 102)
							{
								// GetElementsByTagName searches the whole document. Indexing by
								// count therefore relies on each field tag appearing exactly once
								// per group and nowhere else in the document.
								var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
								var clbDetailString = GetExportUserInputValuebyFieldKey(man, item.FieldOrderID);
								var txtNode = xmlDoc.CreateTextNode(clbDetailString);
								dateXmlNodeList[count].AppendChild(txtNode);
							}
							else
							{
								// Unlike the other fill methods, this passes the zero-based count
								// rather than count + 1.
								var aggregatedValue = GetFormattedValueForXmlFromSchemaExportByFieldId(item, schematimeExport, count);
								var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
								var txtNode = xmlDoc.CreateTextNode(aggregatedValue);
								dateXmlNodeList[count].AppendChild(txtNode);
							}
						}
					}
				}
				count++;
			}
			_transCount = count;
		}

		/// <summary>
		/// Same fill loop as the schema variant for VariousExportCargo rows. It finalizes its own
		/// transaction only when none was passed in.
		/// </summary>
		private void AddDatatoReplicatedTagsMustering(ManualExportCargo manual, ExportSetupCargo esCargo, IEnumerable<IExportCargo> musteringExportList, XmlDocument xmlDoc, int childId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { esCargo, transaction });
			ITransactionHelper trHelper = DataHelper.GetTransactionObject(transaction);

			try
			{
				var count = 0;
				_transCount = 0;
				foreach (VariousExportCargo musteringExport in musteringExportList)
				{
					foreach (ExportSetupXMLFormatCargo item in _selectedIdList)
					{
						if (childId == item.ParentFieldOrderID && item.XmlNodeTypeID == 2)
						{
							if (item.FieldID != 1002 && item.FieldID != 1001 && item.FieldID != 1003)
							{
								if (item.FieldID == 102)
								{
									var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
									var clbDetailString = GetExportUserInputValuebyFieldKey(manual, item.FieldOrderID);
									var txtNode = xmlDoc.CreateTextNode(clbDetailString);
									dateXmlNodeList[count].AppendChild(txtNode);
								}
								else
								{
									// count + 1 gives the value getter a one-based row number,
									// matching WriteXmlDataToFile.
									var val = this.GetFormattedValueForXmlFromExportByFieldId(esCargo, item, musteringExport, count + 1);
									// A null value leaves that row's element empty instead of
									// adding a text node.
									if (val != null)
									{
										var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
										var txtNode = xmlDoc.CreateTextNode(val);
										dateXmlNodeList[count].AppendChild(txtNode);
									}
								}
							}
						}
					}
					count++;
				}
				_transCount = count;
			}
			catch (Exception ex)
			{
				this.Logingformat("", " Error occured while writing data to file in Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR);
				Log.TraceCatch(ex);
				throw;
			}
			finally
			{
				if (transaction == null)
					trHelper.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Production fill loop. Besides user input (102), it handles the 112 field from
		/// _lopenummer.
		/// </summary>
		private void AddDatatoReplicatedTagsProduction(ManualExportCargo manual, ExportSetupCargo esCargo, IEnumerable<IExportCargo> productionExportList, XmlDocument xmlDoc, int childId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { esCargo, transaction });
			ITransactionHelper trHelper = DataHelper.GetTransactionObject(transaction);

			try
			{
				var count = 0;
				_transCount = 0;
				foreach (VariousExportCargo prodExport in productionExportList)
				{
					foreach (ExportSetupXMLFormatCargo item in _selectedIdList)
					{
						if (childId == item.ParentFieldOrderID && item.XmlNodeTypeID == 2)
						{
							if (item.FieldID != 1002 && item.FieldID != 1001 && item.FieldID != 1003)
							{
								if (item.FieldID == 102)
								{
									var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
									var clbDetailString = GetExportUserInputValuebyFieldKey(manual, item.FieldOrderID);
									var txtNode = xmlDoc.CreateTextNode(clbDetailString);
									dateXmlNodeList[count].AppendChild(txtNode);
								}
								else if (item.FieldID == 112)
								{
									//received counter value formatted
									string counterField = ApplyRowFieldFormat(_lopenummer, null, null, null);
									var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
									var txtNode = xmlDoc.CreateTextNode(counterField);
									dateXmlNodeList[count].AppendChild(txtNode);
								}
								else
								{
									// The result is added as a text node without the null check
									// the mustering, cost-center and absence loops use.
									var val = this.GetFormattedValueForXmlFromProductionExportByFieldId(esCargo, item, prodExport, count + 1);
									var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
									var txtNode = xmlDoc.CreateTextNode(val);
									dateXmlNodeList[count].AppendChild(txtNode);
								}
							}
						}
					}
					count++;
				}
				_transCount = count;
			}
			catch (Exception ex)
			{
				this.Logingformat("", " Error occured while writing data to file in Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR);
				Log.TraceCatch(ex);
				throw;
			}
			finally
			{
				if (transaction == null)
					trHelper.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Cost-center fill loop, matching the mustering loop but using the cost-center value
		/// getter.
		/// </summary>
		private void AddDatatoReplicatedTagsCostCenter(ManualExportCargo manual, ExportSetupCargo esCargo, IEnumerable<IExportCargo> costCenterExportList, XmlDocument xmlDoc, int childId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { esCargo, transaction });
			ITransactionHelper trHelper = DataHelper.GetTransactionObject(transaction);

			try
			{
				var count = 0;
				_transCount = 0;
				foreach (VariousExportCargo prodExport in costCenterExportList)
				{
					foreach (ExportSetupXMLFormatCargo item in _selectedIdList)
					{
						if (childId == item.ParentFieldOrderID && item.XmlNodeTypeID == 2)
						{
							if (item.FieldID != 1002 && item.FieldID != 1001 && item.FieldID != 1003)
							{
								if (item.FieldID == 102)
								{
									var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
									var clbDetailString = GetExportUserInputValuebyFieldKey(manual, item.FieldOrderID);
									var txtNode = xmlDoc.CreateTextNode(clbDetailString);
									dateXmlNodeList[count].AppendChild(txtNode);
								}
								else
								{
									var val = this.GetFormattedValueForXmlFromCostCenterExportByFieldId(esCargo, item, prodExport, count + 1);
									if (val != null)
									{
										var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
										var txtNode = xmlDoc.CreateTextNode(val);
										dateXmlNodeList[count].AppendChild(txtNode);
									}
								}
							}
						}
					}
					count++;
				}
				_transCount = count;
			}
			catch (Exception ex)
			{
				this.Logingformat("", " Error occured while writing data to file in Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR);
				Log.TraceCatch(ex);
				throw;
			}
			finally
			{
				if (transaction == null)
					trHelper.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Absence fill loop. Each entry must be an AbsenceExportCargo, and percentage handling
		/// follows the setup's two flags.
		/// </summary>
		private void AddDatatoReplicatedTagsAbsence(ManualExportCargo man, ExportSetupCargo esc, IEnumerable<IExportCargo> absenceExportList, XmlDocument xmlDoc, int childId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { man, esc, absenceExportList, xmlDoc, childId, transaction });
			ITransactionHelper trHelper = DataHelper.GetTransactionObject(transaction);

			try
			{
				var count = 0;
				_transCount = 0;
				var val = string.Empty;
				foreach (AbsenceExportCargo absenceExport in absenceExportList)
				{
					foreach (ExportSetupXMLFormatCargo item in _selectedIdList)
					{
						if (childId == item.ParentFieldOrderID && item.XmlNodeTypeID == 2)
						{
							if (item.FieldID != 1002 && item.FieldID != 1001 && item.FieldID != 1003)
							{
								if (item.FieldID == 102)
								{
									var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
									var clbDetailString = GetExportUserInputValuebyFieldKey(man, item.FieldOrderID);
									var txtNode = xmlDoc.CreateTextNode(clbDetailString);
									dateXmlNodeList[count].AppendChild(txtNode);
								}
								else
								{
									val = this.GetFormattedValueForXmlAbsenceDataByFieldId(esc, item, absenceExport, count + 1, false, esc.HasPercentColumn, esc.UseActualPercentage);
									if (val != null)
									{
										var dateXmlNodeList = xmlDoc.GetElementsByTagName(item.XmlFieldName);
										var txtNode = xmlDoc.CreateTextNode(val);
										dateXmlNodeList[count].AppendChild(txtNode);
									}
								}
							}
						}
					}
					count++;
				}
				_transCount = count;
			}
			catch (Exception ex)
			{
				this.Logingformat("", " Error occured while writing data to file in Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR);
				Log.TraceCatch(ex);
				throw;
			}
			finally
			{
				if (transaction == null)
					trHelper.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Makes countList copies of the first childName element under the first parentName
		/// element. countList - 1 deep clones are added, and nothing happens for 0 or 1. The node
		/// list is live, so each clone becomes the next item after the one it was inserted after.
		/// Example: countList 3, then the first clone becomes item 1 and the second goes after it,
		/// giving original, clone, clone in order.
		/// </summary>
		private void ReplicateFieldListGroup(XmlDocument xmlDoc, string childName, string parentName, int countList)
		{
			var dateList = xmlDoc.GetElementsByTagName(childName);
			var monthList = xmlDoc.GetElementsByTagName(parentName);
			var xmlNode = dateList[0];
			var i = 0;
			for (var j = 0; j < (countList - 1); j++)
			{
				var cloneXmlNode = xmlNode.Clone();
				// dateList[i] must be a direct child of monthList[0], or InsertAfter throws.
				monthList[0].InsertAfter(cloneXmlNode, dateList[i]);
				i++;
			}
		}

		/// <summary>
		/// Writes the whole buffer to filePath, choosing the FileMode from ExportFileAction.
		/// Unknown values behave like 0.
		/// </summary>
		private void AddToFile(System.Text.StringBuilder sb, string filePath, ExportSetupCargo esc)
		{
			FileStream fileStream = null;
			switch (esc.ExportFileAction)
			{
				case 0:	// Create new, delete and create if already exists
					fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
					break;
				case 1://Append to existing, or create new file
					// OpenOrCreate keeps the existing content, and the Seek to the end before the
					// writer is created is what makes this mode append. Without that Seek, the new
					// text would overwrite the file from its start.
					fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
					break;
				case 2:// Fail (error) if file exists, only create new
					// When the file already exists nothing is written and an IOException is raised.
					if (!File.Exists(filePath))
					{
						fileStream = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write);
					}
					else
					{
						throw new IOException("Export file already exists: " + filePath);
					}
					break;
				default:
					fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
					break;
			}

			if (fileStream != null)
			{
				// The seek runs for every mode. It changes nothing for newly created files, which
				// are empty.
				fileStream.Seek(0, SeekOrigin.End);
				var sw = this.CreateStreamWriter(fileStream, esc);
				sw.Write(sb);
				sw.Flush();
				// Closing the writer also closes the underlying FileStream.
				sw.Close();
			}
		}

		/// <summary>
		/// Type H setups always use ISO-8859-1. All others use the encoding named by FileEncode,
		/// and Encoding.GetEncoding throws if that encoding is not known. The caller owns the
		/// returned writer and must close it.
		/// </summary>
		public StreamWriter CreateStreamWriter(FileStream fileStream, ExportSetupCargo esCargo)
		{
			StreamWriter sw;
			if (esCargo.SetupType == ExportTypeEnum.H.ToString())
			{
				sw = new StreamWriter(fileStream, System.Text.Encoding.GetEncoding("ISO-8859-1"));
				Log.Debug("Spesialtilpasning for Hogia: encoding ISO-8859-1 blir brukt på eksportfilene");
			}
			else
			{
				sw = new StreamWriter(fileStream, System.Text.Encoding.GetEncoding(esCargo.FileEncode));
			}
			return sw;
		}
	}
}
