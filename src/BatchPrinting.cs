/*
 * Prints a run of RFID labels by building one label XML document per label, sending it through the
 * printer communication layer and reporting each printed tag back through that same layer.
 * PrintTag stores the command, the format number and the template command in fields, then calls
 * Print, which reads them. Print builds one field map from the command's text fields and barcodes,
 * the hex-encoded tag identifier and tag data, and an empty value for each template field not
 * supplied. The map lives across the label loop, so increments applied after one label show up in
 * the next label's values.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using Microsoft.SensorServices.Rfid;
using Microsoft.SensorServices.Rfid.Dspi;
using System.IO.SensorServices.Rfid.Client;
using Microsoft.SensorServices.Rfid.Utilities;
namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    public class BatchPrinting
    {
        private ILogger logger;
        /// <summary>
        /// Receives every label document and every printed-tag event; Print sets its sbplMode flag
        /// before each send.
        /// </summary>
        private SatoPrinterCommLayer printerCommLayer;
        /// <summary>
        /// Only Print reads this field and the two after it, so PrintTag must store all three
        /// before calling Print.
        /// </summary>
        private PrintTagCommand tagCommand;
        private int formatNo;
        /// <summary>
        /// Its Response.StandardizedTemplate lists the field names that every label is given, empty
        /// if the command does not supply them.
        /// </summary>
        private GetStandardizedPrintTemplateCommand oriCommand;
        
        public BatchPrinting(SatoPrinterCommLayer printer, ILogger logger)
        {
            printerCommLayer = printer;
            this.logger = logger;
        }

        /// <summary>
        /// Prints synchronously: the call returns only after all Count labels are sent, each
        /// followed by a 200 ms wait, so a Count of 5 blocks for at least one second.
        /// </summary>
        public void PrintTag(PrintTagCommand command, int formatNo, GetStandardizedPrintTemplateCommand OriCmd)
        {
            tagCommand = command;
            this.formatNo = formatNo;
            this.oriCommand = OriCmd;
            Print();
        }

        private void Print()
        {
            StringBuilder strXml = new StringBuilder();

            logger.Info("Text field and barcode field count : " + tagCommand.PrintLabel.TextFieldsAndBarcodes.Count);
            // A null tag id is only logged here. Logging it as both ASCII and hex shows printable
            // ids as text alongside the raw bytes.
            if (tagCommand.PrintLabel.GetTagId() != null)
            {
                logger.Info("Tag id : " + System.Text.Encoding.ASCII.GetString(tagCommand.PrintLabel.GetTagId()));
                logger.Info("Tag id in Hex : " + HexUtilities.HexEncode(tagCommand.PrintLabel.GetTagId()));
            }
            else
            {
                logger.Info("tagCommand.PrintLabel.GetTagId() is null");
            }

            if (tagCommand.PrintLabel.GetTagData() != null)
            {
                logger.Info("Tad data : " + System.Text.Encoding.ASCII.GetString(tagCommand.PrintLabel.GetTagData()));
                logger.Info("Tad data in Hex : " + HexUtilities.HexEncode(tagCommand.PrintLabel.GetTagData()));
            }
            else
            {
                logger.Info("tagCommand.PrintLabel.GetTagData() is null");
            }


            Dictionary<string, string> tempFieldList = new Dictionary<string, string>();
            
            // Copies the command's fields into a local map and keeps the first value seen for each
            // key. The increments below then change only this map, not the command's own
            // collection.
            foreach (KeyValuePair<string, string> dic in tagCommand.PrintLabel.TextFieldsAndBarcodes)
            {
                if (!tempFieldList.ContainsKey(dic.Key))
                {
                    tempFieldList.Add(dic.Key, dic.Value);
                }
            }

            //for the text fields that are not provided in the print metadata
            tempFieldList.Add("TagIdentifier", HexUtilities.HexEncode(tagCommand.PrintLabel.GetTagId()));
            // These hex strings are decoded back to bytes for each printed-tag event, so after an
            // increment the event carries the stepped id or data.
            tempFieldList.Add("TagData", HexUtilities.HexEncode(tagCommand.PrintLabel.GetTagData()));

            //add additional metadata if it is missing, else the subsequent segement of the code will throw listnotfoundexception
              foreach (PrintTemplateField currentField in oriCommand.Response.StandardizedTemplate)          
             {
                    // Fields already in the map keep their values; only names that are absent get
                    // an empty string.
                    if (!tempFieldList.ContainsKey(currentField.Name))                
                        tempFieldList.Add(currentField.Name, "");                
            }

              // Runs once per label, so a Count of zero or less prints nothing. Each document
              // requests quantity 1, so the label count comes from this loop, and that lets the
              // values change between labels.
              for (int i = 1; i <= tagCommand.Count; i++)
              {
                  // From the second label on, this logs the values after the previous label's
                  // increments.
                  foreach (KeyValuePair<string, string> dic in tempFieldList)
                  {
                      logger.Info("field name : " + dic.Key.ToString() + "      field value : " + dic.Value.ToString());
                  }

                  // A fresh builder for each label stops one document from being appended to the
                  // last.
                  strXml = new StringBuilder();
                  strXml.Append("<?xml version=\"1.0\" standalone=\"no\"?>");
                  strXml.Append("<!DOCTYPE labels SYSTEM \"label.dtd\">");
                  // For example, a formatNo of 3 gives _FORMAT="3". Printer name and job name are
                  // the same fixed text for every label.
                  strXml.Append("<labels _FORMAT=\"" + this.formatNo.ToString() + "\" _QUANTITY=\"1\" _PRINTERNAME=\"Printer 1\" _JOBNAME=\"LBL101\">");
                  strXml.Append("<label>");
                  foreach (KeyValuePair<string, string> dic in tempFieldList)
                  {
                      //the TagIdentifier must be a numeric value, this is needed since the fields are unordered in .net
                      if (dic.Key == "TagIdentifier")
                      {
                          // This element carries only its name, with empty content, so the
                          // identifier's value is not sent in the XML. The name is a fixed
                          // literal, so it needs no escaping.
                          strXml.Append("<variable name = \"" + dic.Key + "\"></variable>");
                      }
                      else
                      {
                          // SecurityElement.Escape turns &, <, >, double quote and apostrophe into
                          // entities, so names and values that hold them still give well-formed
                          // XML.
                          strXml.Append("<variable name = \"" + SecurityElement.Escape(dic.Key) + "\">" + SecurityElement.Escape(dic.Value) + "</variable>");
                      }
                  }
                  strXml.Append("</label>");
                  strXml.Append("</labels>");

                   printerCommLayer.sbplMode = false;
                   // No reply is read after the send. The event below is raised with true whatever
                   // the printer did.
                   printerCommLayer.SendCommand(strXml.ToString());


                   logger.Info("command sent, no reponse is expected from the printer {0}", strXml.ToString());

                // Built from the map before this label's increments, so the event describes the
                // label just sent. Access code, kill code and lock targets are passed through
                // unchanged for every label.
                PrintLabel generatedPrintLabel = new PrintLabel(HexUtilities.HexDecode(tempFieldList["TagIdentifier"]),
                    HexUtilities.HexDecode(tempFieldList["TagData"]),
                    tagCommand.PrintLabel.GetNewAccessCode(),
                    tagCommand.PrintLabel.GetNewKillCode(),
                    tempFieldList,
                    tagCommand.PrintLabel.LockTargets);

                TagPrintedEvent tagPrintedEvent = new TagPrintedEvent(generatedPrintLabel,true);
                
                // Raised synchronously once per label, before the values for the next label are
                // computed.
                printerCommLayer.handleAsynchronousTagPrintedEvent(tagPrintedEvent);//pass the event back to device provider or client
                                
                // A null FieldIncrements makes every label repeat the same values. Increment keys
                // that are not in the map are skipped, and so are formats other than the three
                // handled.
                if (tagCommand.FieldIncrements != null)
                {
                    foreach (KeyValuePair<string, FieldIncrementInfo> dic in tagCommand.FieldIncrements)
                    {
                        if (tempFieldList.ContainsKey(dic.Key))
                        {
                            if (dic.Value.IncrementFormat == DataFormat.Decimal)
                            {
                                string valInStr = tempFieldList[dic.Key];
                                logger.Info("Original value : " + valInStr);
                                // Start and End are 1-based and inclusive. For example, with
                                // "AB0099", Start 3 and End 6, the call is Substring(2, 4), which
                                // gives "0099".
                                string extractedValue = tempFieldList[dic.Key].Substring((int)(dic.Value.StartPosition - 1), (int)(dic.Value.EndPosition - dic.Value.StartPosition) + 1);
                                logger.Info("Extracted value : " + extractedValue);
                                string newValue = "";
                                long temp = 0;
                                // On a parse failure the field stays unchanged and only a log line
                                // is written. On success, temp.ToString() keeps no leading zeros,
                                // so "0099" plus 1 becomes "100", three digits where there were
                                // four.
                                if (long.TryParse(extractedValue, out temp))
                                {
                                    temp = temp + (long)(dic.Value.Increment);
                                    newValue = temp.ToString();
                                    logger.Info("Increment value : " + dic.Value.Increment.ToString());
                                    logger.Info("newValue : " + newValue);
                                    tempFieldList[dic.Key] = ProviderHelper.ReplaceString(valInStr, (int)dic.Value.StartPosition, (int)dic.Value.EndPosition, newValue);
                                    logger.Info("New value after increment : " + tempFieldList[dic.Key]);
                                }
                                else
                                {
                                    logger.Info("Increment key : " + dic.Key + " failed. valInStr : " + valInStr);
                                }
                            }
                            else if (dic.Value.IncrementFormat == DataFormat.Hexadecimal)
                            {
                                string valInStr = tempFieldList[dic.Key];
                                logger.Info("Original value : " + valInStr);
                                string extractedValue = tempFieldList[dic.Key].Substring((int)(dic.Value.StartPosition - 1), (int)(dic.Value.EndPosition - dic.Value.StartPosition) + 1);
                                logger.Info("Extracted value : " + extractedValue);

                                string newValue = "";
                                // Pads an odd-length slice to an even length. For example, "FFF"
                                // becomes "0FFF", which parses as 4095.
                                if ((extractedValue.Length % 2 != 0))
                                {
                                    extractedValue = "0" + extractedValue;
                                }
                                long l = 0;
                                if (long.TryParse(extractedValue, System.Globalization.NumberStyles.HexNumber, null, out l))
                                {
                                    l = l + (long)dic.Value.Increment;
                                    // "X2" writes uppercase hex with at least two digits. For
                                    // example, 9 plus 1 gives "0A", and 4095 plus 1 gives "1000".
                                    newValue = l.ToString("X2");
                                    tempFieldList[dic.Key] = ProviderHelper.ReplaceString(valInStr, (int)dic.Value.StartPosition, (int)dic.Value.EndPosition, newValue);
                                    logger.Info("New value after increment : " + tempFieldList[dic.Key]);
                                }
                                else
                                {
                                    logger.Info("Increment key : " + dic.Key + " failed. valInStr : " + valInStr);
                                }
                            }
                            else if (dic.Value.IncrementFormat == DataFormat.Binary)
                            {
                                string valInStr = tempFieldList[dic.Key];
                                logger.Info("Original value : " + valInStr);
                                string extractedValue = tempFieldList[dic.Key].Substring((int)(dic.Value.StartPosition - 1), (int)(dic.Value.EndPosition - dic.Value.StartPosition) + 1);
                                logger.Info("Extracted value : " + extractedValue);

                                string newValue = "";
                                // Unlike the other two formats, this path has no parse check. The
                                // sum is also cast to int before DecimalToBase converts it back to
                                // binary text.
                                long l = ProviderHelper.BaseToDecimal(extractedValue, 2);
                                l = l + (long)dic.Value.Increment;
                                newValue = ProviderHelper.DecimalToBase((int)l, 2);
                                tempFieldList[dic.Key] = ProviderHelper.ReplaceString(valInStr, (int)dic.Value.StartPosition, (int)dic.Value.EndPosition, newValue);
                                logger.Info("New value after increment : " + tempFieldList[dic.Key]);

                            }
                        }
                    }
                }
                // Waits 200 ms after every label, the last one included.
                System.Threading.Thread.Sleep(200);
              }           
        }
    }
}
