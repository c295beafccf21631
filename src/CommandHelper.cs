using System;
using System.Text;
using System.IO.SensorServices.Rfid.Client;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    // Summary.
    //  Implementation for all the Sato driver custom commands
    public class CommandHelper
    {
        /// <summary>
        /// Each Derive method turns named parameters into one ESC-separated command string and logs
        /// it. Lookups go through DecodeCustomCommandParams, so parameter names match in any case.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// Every method except DeriveSwitchModeCommand logs through this, so a null logger makes
        /// them throw NullReferenceException at their first call.
        /// </summary>
        public CommandHelper(ILogger logger)
        {
            this.logger = logger;
        }

        // One to One Custom Command Implementation from
        // agreed SPTL Command list :
        // For each function, one custom command is implemetned.
        // SPTL function signature : 
        // Params are defined using hash table with a string key.
        // pos-x,pos-y and print data are compulsary params
        // other params are optional, ie has a default value.

        public string DeriveAddBarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            // Builds ESC "V" posY and ESC "H" posX, then an optional F expression. Next comes ESC
            // with ratio, type, width and height, then the possibly enclosed data. For types "3",
            // "4" and "H" an explain-word segment may follow.
            logger.Info("DeriveAddBarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the value of barcode type
            string barcodeType = (string)paramsHashTable["BarcodeType".ToUpper()];

            // get the values of min bar size and hight
            string barcodeRatio = (string)paramsHashTable["BarcodeRatio".ToUpper()];
            string barWidth = (string)paramsHashTable["BarWidth".ToUpper()];
            string barHeight = (string)paramsHashTable["BarHeight".ToUpper()];

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];
            string sequState = (string)paramsHashTable["SequentialNo".ToUpper()];

            // Process the optional values

            string printNoIncValue = "1";
            // These defaults apply only when a key is absent. A key sent with a null value
            // replaces the default with null, which Append writes as nothing: a null IncDecSign
            // gives "F11,8,0,0".
            string incDecSign = "+";
            string incDecValue = "1";
            string effectiveDigit = "8";
            string invalid0 = "0";
            string decimalHex = "0";
            // Now process the optional parameters. Note that for each of 
            // the boolean parameters we check for the presence since they 
            // are optional parameters. default condition is no processing.

            // Now process optional parameters like printNoIdenticalInfo etc
            if (paramsHashTable.ContainsKey("PrintNoIdenticalInfo".ToUpper()))
            {
                printNoIncValue = (string)paramsHashTable["PrintNoIdenticalInfo".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecSign".ToUpper()))
            {
                incDecSign = (string)paramsHashTable["IncDecSign".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecValue".ToUpper()))
            {
                incDecValue = (string)paramsHashTable["IncDecValue".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("EffectiveDigit".ToUpper()))
            {
                effectiveDigit = (string)paramsHashTable["EffectiveDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("InvalidDigit".ToUpper()))
            {
                invalid0 = (string)paramsHashTable["InvalidDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("DecimalHex".ToUpper()))
            {
                decimalHex = (string)paramsHashTable["DecimalHex".ToUpper()];
            }

            // explain word is used in 3,4,H barcode symbology
            string explainWord = "";
            string explainWordFontType = "";

            // For types "3", "4" and "H" the explain word is required, because a missing
            // ExplainWord is null and Trim throws NullReferenceException. For all other types it
            // is neither read nor written.
            if (barcodeType == "3" || barcodeType == "4" || barcodeType == "H")
            {
                // get the explain word
                explainWord = (string)paramsHashTable["ExplainWord".ToUpper()];
                // Because of the trim, a word made only of spaces counts as empty below and adds
                // no explain segment.
                explainWord = explainWord.Trim();

                // get the expain word font type
                explainWordFontType = (string)paramsHashTable["ExplainWordFontType".ToUpper()];
            }

            // Two escape sequence indicate that 
            // the characters that follow are text 
            // printing commands
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            // Y is written before X in every positioned command in this class. Both values are
            // written unpadded.
            driverCommand.Append("H" + posX);
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct
            // vertical and horizontal positions.

            // Generate the Format ID expression.
            // F Format ID (print format No.(variable name))
            // ^ print data shift selection
            // + print data shift direction
            // yyy shift quantity
            // , count method(,) 
            // zz effective digits
            // , leading zero (,)
            // t (+/-)(decimal / hex)
            if (sequState == "1")
            {
                // Two escape sequence indicate that 
                // the characters that follow are text 
                // printing commands

                driverCommand.Append(CommandConstants.ESC); //escape sequence 1
                // The F expression is written only when SequentialNo is exactly "1". If it is
                // absent or has any other value, the expression is left out. With every optional
                // value at its default it reads "F1+1,8,0,0".
                driverCommand.Append("F");  //F Format ID (print format No.(variable name))
                driverCommand.Append(printNoIncValue);//^ print data shift selection
                driverCommand.Append(incDecSign);//+ print data shift direction
                driverCommand.Append(incDecValue);//yyy shift quantity
                driverCommand.Append(",");//, count method(,) 
                driverCommand.Append(effectiveDigit);//zz effective digits
                driverCommand.Append(",");// leading zero (,)
                driverCommand.Append(invalid0);
                driverCommand.Append(",");// t (+/-)(decimal / hex)
                driverCommand.Append(decimalHex);

            }
            // Barcode printing command in SATO is defined as 
            // "ESC" + None / A (var name:D1) + (One character selected)
            // r (var name:r) + w1w2 + h1h2
            // (var name:C) + (print data comparison)* + s * s
            // where r is minimum bar ratio usually 2:1 to 3:1
            // and * is four space between barcode and explain text when 
            // the explain text is not stringified and 
            // for four dots between barcode and explain text when the
            // explain text is stringified and XX is the number of characters 
            // of explain text
            // using quotes to indentify the string values for the font size
            driverCommand.Append(CommandConstants.ESC); //escape sequence 2
            // The order is ratio, type, two-digit width, three-digit height. Width "3" becomes
            // "03" and height "50" becomes "050"; longer values are kept whole. A missing BarWidth
            // or BarHeight throws NullReferenceException at PadLeft.
            driverCommand.Append(barcodeRatio);
            driverCommand.Append(barcodeType);
            driverCommand.Append(barWidth.PadLeft(2, '0'));
            driverCommand.Append(barHeight.PadLeft(3, '0'));

            // Types "0" and "1" put one character on each side of the data ("A" and "*"
            // respectively), so "123" with type "1" becomes "*123*". Other types send the data as
            // it is.
            driverCommand.Append(EncloseBarcodePrintData(barcodeType, printData));
            if (barcodeType == "3" || barcodeType == "4" || barcodeType == "H")
            {
                // extra parameters for explain word 
                if (explainWord.Length > 0)
                {
                    // The explain text forms a separate ESC segment: the font type followed
                    // immediately by the trimmed word.
                    driverCommand.Append(CommandConstants.ESC);
                    driverCommand.Append(explainWordFontType);
                    driverCommand.Append(explainWord);
                }
            }

            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        /// <summary>
        /// Uses the same position and F expression as DeriveAddBarcodeCommand, then ESC "BI" with a
        /// two-digit width and a three-digit height. The explain word and the data follow with no
        /// separator between them.
        /// </summary>
        public string DeriveAddEAN128BarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddEAN128BarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of min bar size and hight
            string barWidth = (string)paramsHashTable["BarWidth".ToUpper()];
            string barHeight = (string)paramsHashTable["BarHeight".ToUpper()];

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            // get the explain word
            string explainWord = (string)paramsHashTable["ExplainWord".ToUpper()];

            // get the incremental function 
            string sequState = (string)paramsHashTable["SequentialNo".ToUpper()];

            // Process the optional values

            string printNoIncValue = "1";
            string incDecSign = "+";
            string incDecValue = "1";
            string effectiveDigit = "8";
            string invalid0 = "0";
            string decimalHex = "0";

            // Now process the optional parameters. Note that for each of 
            // the boolean parameters we check for the presence since they 
            // are optional parameters. default condition is no processing.

            // Now process optional parameters like printNoIdenticalInfo etc
            if (paramsHashTable.ContainsKey("PrintNoIdenticalInfo".ToUpper()))
            {
                printNoIncValue = (string)paramsHashTable["PrintNoIdenticalInfo".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecSign".ToUpper()))
            {
                incDecSign = (string)paramsHashTable["IncDecSign".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecValue".ToUpper()))
            {
                incDecValue = (string)paramsHashTable["IncDecValue".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("EffectiveDigit".ToUpper()))
            {
                effectiveDigit = (string)paramsHashTable["EffectiveDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("InvalidDigit".ToUpper()))
            {
                invalid0 = (string)paramsHashTable["InvalidDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("DecimalHex".ToUpper()))
            {
                decimalHex = (string)paramsHashTable["DecimalHex".ToUpper()];
            }

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            // Generate the Format ID expression.
            // F Format ID (print format No.(variable name))
            // ^ print data shift selection
            // + print data shift direction
            // yyy shift quantity
            // , count method(,) 
            // zz effective digits
            // , leading zero (,)
            // t (+/-)(decimal / hex)
            if (sequState == "1")
            {

                // Two escape sequence indicate that 
                // the characters that follow are text 
                // printing commands

                driverCommand.Append(CommandConstants.ESC); //escape sequence 1
                driverCommand.Append("F");  //F Format ID (print format No.(variable name))
                driverCommand.Append(printNoIncValue);//^ print data shift selection
                driverCommand.Append(incDecSign);//+ print data shift direction
                driverCommand.Append(incDecValue);//yyy shift quantity
                driverCommand.Append(",");//, count method(,) 
                driverCommand.Append(effectiveDigit);//zz effective digits
                driverCommand.Append(",");// leading zero (,)
                driverCommand.Append(invalid0);
                driverCommand.Append(",");// t (+/-)(decimal / hex)
                driverCommand.Append(decimalHex);

            }

            // Barcode printing command in SATO is defined as
            // "BI" +
            // AA + (var name:D1) + FSA(0F) + r1r2 (var name:r) + 
            // w1w2 + h1h2
            // (print data comparison)* + xxxxyyyyyyyyyyy = Explain *

            // where r is minimum bar ratio usually 2:1 to 3:1
            // and * is four space between barcode and explain text when 
            // the explain text is not stringified and 
            // for four dots between barcode and explain text when the
            // explain text is stringified and XX is the number of characters 
            // of explain text
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("BI");
            driverCommand.Append(barWidth.PadLeft(2, '0'));
            driverCommand.Append(barHeight.PadLeft(3, '0'));
            // ExplainWord is read without a presence check. If absent it is null and appends
            // nothing, leaving only the data after the height.
            driverCommand.Append(explainWord);
            driverCommand.Append(printData);
            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        /// <summary>
        /// Like DeriveAddEAN128BarcodeCommand, except the segment is "BC" and it carries a data
        /// length before the data instead of an explain word.
        /// </summary>
        public string DeriveAddCODE93BarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddCODE93BarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of min bar size and hight
            string barWidth = (string)paramsHashTable["BarWidth".ToUpper()];
            string barHeight = (string)paramsHashTable["BarHeight".ToUpper()];

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            // get the incremental function 
            string sequState = (string)paramsHashTable["SequentialNo".ToUpper()];

            // Process the optional values

            string printNoIncValue = "1";
            string incDecSign = "+";
            string incDecValue = "1";
            string effectiveDigit = "8";
            string invalid0 = "0";
            string decimalHex = "0";

            // Now process the optional parameters. Note that for each of 
            // the boolean parameters we check for the presence since they 
            // are optional parameters. default condition is no processing.

            // Now process optional parameters like printNoIdenticalInfo etc
            if (paramsHashTable.ContainsKey("PrintNoIdenticalInfo".ToUpper()))
            {
                printNoIncValue = (string)paramsHashTable["PrintNoIdenticalInfo".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecSign".ToUpper()))
            {
                incDecSign = (string)paramsHashTable["IncDecSign".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecValue".ToUpper()))
            {
                incDecValue = (string)paramsHashTable["IncDecValue".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("EffectiveDigit".ToUpper()))
            {
                effectiveDigit = (string)paramsHashTable["EffectiveDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("InvalidDigit".ToUpper()))
            {
                invalid0 = (string)paramsHashTable["InvalidDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("DecimalHex".ToUpper()))
            {
                decimalHex = (string)paramsHashTable["DecimalHex".ToUpper()];
            }

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            // Generate the Format ID expression.
            // F Format ID (print format No.(variable name))
            // ^ print data shift selection
            // + print data shift direction
            // yyy shift quantity
            // , count method(,) 
            // zz effective digits
            // , leading zero (,)
            // t (+/-)(decimal / hex)
            if (sequState == "1")
            {

                // Two escape sequence indicate that 
                // the characters that follow are text 
                // printing commands

                driverCommand.Append(CommandConstants.ESC); //escape sequence 1
                driverCommand.Append("F");  //F Format ID (print format No.(variable name))
                driverCommand.Append(printNoIncValue);//^ print data shift selection
                driverCommand.Append(incDecSign);//+ print data shift direction
                driverCommand.Append(incDecValue);//yyy shift quantity
                driverCommand.Append(",");//, count method(,) 
                driverCommand.Append(effectiveDigit);//zz effective digits
                driverCommand.Append(",");// leading zero (,)
                driverCommand.Append(invalid0);
                driverCommand.Append(",");// t (+/-)(decimal / hex)
                driverCommand.Append(decimalHex);

            }

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            // Barcode printing command in SATO is defined as
            // "BC" +
            // FSA(0F) + r1r2 (var name:r) + 
            // w1w2 + h1h2
            // (print data xx)* + (print data comparison)* 

            // where r is minimum bar ratio usually 2:1 to 3:1
            // and * is four space between barcode and explain text when 
            // the explain text is not stringified and 
            // for four dots between barcode and explain text when the
            // explain text is stringified and XX is the number of characters 
            // of explain text
            driverCommand.Append("BC");
            driverCommand.Append(barWidth.PadLeft(2, '0'));
            driverCommand.Append(barHeight.PadLeft(3, '0'));
            // This is a two-digit data length written before the data: 7 characters give "07", and
            // 100 or more give three digits. CODE128, EAN128, Bookland and Postnet send no length.
            driverCommand.Append(printData.Length.ToString().PadLeft(2, '0'));
            driverCommand.Append(printData);
            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        /// <summary>
        /// Like DeriveAddCODE93BarcodeCommand, but with "BG" and no length field: the data follows
        /// the three-digit height directly.
        /// </summary>
        public string DeriveAddCODE128BarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddCODE128BarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of min bar size and hight
            string barWidth = (string)paramsHashTable["BarWidth".ToUpper()];
            string barHeight = (string)paramsHashTable["BarHeight".ToUpper()];

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            // get the incremental function 
            string sequState = (string)paramsHashTable["SequentialNo".ToUpper()];

            // Process the optional values

            string printNoIncValue = "1";
            string incDecSign = "+";
            string incDecValue = "1";
            string effectiveDigit = "8";
            string invalid0 = "0";
            string decimalHex = "0";

            // Now process the optional parameters. Note that for each of 
            // the boolean parameters we check for the presence since they 
            // are optional parameters. default condition is no processing.

            // Now process optional parameters like printNoIdenticalInfo etc
            if (paramsHashTable.ContainsKey("PrintNoIdenticalInfo".ToUpper()))
            {
                printNoIncValue = (string)paramsHashTable["PrintNoIdenticalInfo".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecSign".ToUpper()))
            {
                incDecSign = (string)paramsHashTable["IncDecSign".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecValue".ToUpper()))
            {
                incDecValue = (string)paramsHashTable["IncDecValue".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("EffectiveDigit".ToUpper()))
            {
                effectiveDigit = (string)paramsHashTable["EffectiveDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("InvalidDigit".ToUpper()))
            {
                invalid0 = (string)paramsHashTable["InvalidDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("DecimalHex".ToUpper()))
            {
                decimalHex = (string)paramsHashTable["DecimalHex".ToUpper()];
            }

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            // Generate the Format ID expression.
            // F Format ID (print format No.(variable name))
            // ^ print data shift selection
            // + print data shift direction
            // yyy shift quantity
            // , count method(,) 
            // zz effective digits
            // , leading zero (,)
            // t (+/-)(decimal / hex)
            if (sequState == "1")
            {

                // Two escape sequence indicate that 
                // the characters that follow are text 
                // printing commands

                driverCommand.Append(CommandConstants.ESC); //escape sequence 1
                driverCommand.Append("F");  //F Format ID (print format No.(variable name))
                driverCommand.Append(printNoIncValue);//^ print data shift selection
                driverCommand.Append(incDecSign);//+ print data shift direction
                driverCommand.Append(incDecValue);//yyy shift quantity
                driverCommand.Append(",");//, count method(,) 
                driverCommand.Append(effectiveDigit);//zz effective digits
                driverCommand.Append(",");// leading zero (,)
                driverCommand.Append(invalid0);
                driverCommand.Append(",");// t (+/-)(decimal / hex)
                driverCommand.Append(decimalHex);

            }
            // Barcode printing command in SATO is defined as
            // "BG" +
            // FSA(0F) + r1r2 (var name:r) + 
            // w1w2 + h1h2
            // (print data xx)* + (print data comparison)* 

            // where r is minimum bar ratio usually 2:1 to 3:1
            // and * is four space between barcode and explain text when 
            // the explain text is not stringified and 
            // for four dots between barcode and explain text when the
            // explain text is stringified and XX is the number of characters 
            // of explain text

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("BG");
            driverCommand.Append(barWidth.PadLeft(2, '0'));
            driverCommand.Append(barHeight.PadLeft(3, '0'));

            driverCommand.Append(printData);
            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        /// <summary>
        /// Has no F expression and no optional values: just position, then ESC "BF" with the
        /// two-digit width, three-digit height and data.
        /// </summary>
        public string DeriveAddBooklandBarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddBooklandBarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of min bar size and hight
            string barWidth = (string)paramsHashTable["BarWidth".ToUpper()];
            string barHeight = (string)paramsHashTable["BarHeight".ToUpper()];

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.	
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            // Barcode printing command in SATO is defined as
            // "BF" + FSA(0F) + r1r2 (var name:r) + 
            // w1w2 + h1h2
            // (print data comparison)*
            // where r is minimum bar ratio usually 2:1 to 3:1
            // and * is four space between barcode and explain text when 
            // the explain text is not stringified and 
            // for four dots between barcode and explain text when the
            // explain text is stringified and XX is the number of characters 
            // of explain text
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("BF");
            driverCommand.Append(barWidth.PadLeft(2, '0'));
            driverCommand.Append(barHeight.PadLeft(3, '0'));
            driverCommand.Append(printData);
            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddPostnetBarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddPostnetBarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            // get the incremental function 
            string sequState = (string)paramsHashTable["SequentialNo".ToUpper()];

            // Process the optional values

            string printNoIncValue = "1";
            string incDecSign = "+";
            string incDecValue = "1";
            string effectiveDigit = "8";
            string invalid0 = "0";
            string decimalHex = "0";

            // Now process the optional parameters. Note that for each of 
            // the boolean parameters we check for the presence since they 
            // are optional parameters. default condition is no processing.

            // Now process optional parameters like printNoIdenticalInfo etc
            if (paramsHashTable.ContainsKey("PrintNoIdenticalInfo".ToUpper()))
            {
                printNoIncValue = (string)paramsHashTable["PrintNoIdenticalInfo".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecSign".ToUpper()))
            {
                incDecSign = (string)paramsHashTable["IncDecSign".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("IncDecValue".ToUpper()))
            {
                incDecValue = (string)paramsHashTable["IncDecValue".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("EffectiveDigit".ToUpper()))
            {
                effectiveDigit = (string)paramsHashTable["EffectiveDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("InvalidDigit".ToUpper()))
            {
                invalid0 = (string)paramsHashTable["InvalidDigit".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("DecimalHex".ToUpper()))
            {
                decimalHex = (string)paramsHashTable["DecimalHex".ToUpper()];
            }

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            // Generate the Format ID expression.
            // F Format ID (print format No.(variable name))
            // ^ print data shift selection
            // + print data shift direction
            // yyy shift quantity
            // , count method(,) 
            // zz effective digits
            // , leading zero (,)
            // t (+/-)(decimal / hex)
            if (sequState == "1")
            {
                driverCommand.Append(CommandConstants.ESC); //escape sequence 1
                driverCommand.Append("F");  //F Format ID (print format No.(variable name))
                driverCommand.Append(printNoIncValue);//^ print data shift selection
                driverCommand.Append(incDecSign);//+ print data shift direction
                driverCommand.Append(incDecValue);//yyy shift quantity
                driverCommand.Append(",");//, count method(,) 
                driverCommand.Append(effectiveDigit);//zz effective digits
                driverCommand.Append(",");// leading zero (,)
                driverCommand.Append(invalid0);
                driverCommand.Append(",");// t (+/-)(decimal / hex)
                driverCommand.Append(decimalHex);

            }
            // Barcode printing command in SATO is defined as
            // "BP" + FSA(0F) + 
            // (print data comparison) * . 

            // * is four space between barcode and explain text when 
            // the explain text is not stringified and 
            // for four dots between barcode and explain text when the
            // explain text is stringified and XX is the number of characters 
            // of explain text
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // Postnet has no width, height or length field, so the data follows "BP" directly.
            driverCommand.Append("BP");

            driverCommand.Append(printData);
            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddQRBarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddQRBarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of error correction level
            string errCorrectionLevel = (string)paramsHashTable["ErrCorrectionLevel".ToUpper()];
            // get the values of connention mode
            string concatenationMode = (string)paramsHashTable["ConcatenationMode".ToUpper()];
            // get the values of cell size
            string cellSize = (string)paramsHashTable["CellSize".ToUpper()];

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            // QR Barcode printing command in SATO is defined as
            // "BQ" + ErrCorrectionLevel + ConcatenationMode + cellSize
            // printData data (charaters)
            // * is four space between barcode and explain text when 
            // the explain text is not stringified and 
            // for four dots between barcode and explain text when the
            // explain text is stringified and XX is the number of characters 
            // of explain text
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("BQ");
            driverCommand.Append(errCorrectionLevel);
            driverCommand.Append(concatenationMode);
            // Cell size is padded to two digits, e.g. "4" becomes "04". Error correction level and
            // concatenation mode are written unpadded straight after "BQ". A comma separates the
            // settings from the data.
            driverCommand.Append(cellSize.PadLeft(2, '0'));
            driverCommand.Append(",");
            driverCommand.Append(printData);
            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddVeriCodeBarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddVeriCodeBarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of label matrix size
            string labelMatrixSize = (string)paramsHashTable["LabelMatrixSize".ToUpper()];
            // get the values of error correction level
            string errCorrectionLevel = (string)paramsHashTable["ErrCorrectionLevel".ToUpper()];

            // get the values of vertical and horizontal cell size
            string horizontalCellSize = (string)paramsHashTable["H-CellSize".ToUpper()];
            string verticalCellSize = (string)paramsHashTable["V-CellSize".ToUpper()];

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            // VeriCode Barcode printing command in SATO is defined as
            // "VC" + labelMatrixSize + errCorrectionLevel + 
            // + horizontalCellSize + verticalCellSize + printData
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("VC");
            driverCommand.Append(labelMatrixSize);
            driverCommand.Append(errCorrectionLevel);
            // Both cell sizes are padded to two digits, horizontal first. Matrix size and error
            // correction are unpadded.
            driverCommand.Append(horizontalCellSize.PadLeft(2, '0'));
            driverCommand.Append(verticalCellSize.PadLeft(2, '0'));
            driverCommand.Append(printData);
            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddMaxiBarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddMaxiBarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of symbol number
            string symbolNo = (string)paramsHashTable["SymbolNumber".ToUpper()];

            // get the values of symbol digit number
            string symboleDigitNo = (string)paramsHashTable["SymbolDigitNumber".ToUpper()];

            // get the values of mode
            string mode = (string)paramsHashTable["Mode".ToUpper()];

            string postalCode = "";
            string countryCode = "";
            string serviceClass = "";
            // Postal, country and service values are read only for modes "2" and "3". For every
            // other mode they stay "" and none of them is written.
            if ((mode == "2") || (mode == "3"))
            {
                // get the values of postal code
                postalCode = (string)paramsHashTable["PostalCode".ToUpper()];

                // get the values of country code
                countryCode = (string)paramsHashTable["CountryCode".ToUpper()];

                // get the values of service class
                serviceClass = (string)paramsHashTable["ServiceClass".ToUpper()];
            }
            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            // Maxi Barcode printing command in SATO is defined as
            // "BV" + symbolNo + symboleDigitNo + mode
            // + printdata
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // Fields are comma-separated in this order: symbol number, digit count, mode, then
            // postal, country and service for modes "2" and "3". A final comma always precedes the
            // data.
            driverCommand.Append("BV");
            driverCommand.Append(symbolNo);
            driverCommand.Append(",");
            driverCommand.Append(symboleDigitNo);
            driverCommand.Append(",");
            driverCommand.Append(mode);

            if ((mode == "2") || (mode == "3"))
            {
                driverCommand.Append(",");
                if (mode == "3")
                {
                    // Mode "3" fixes the postal code at six characters: "1234" becomes "001234",
                    // and "12345678" keeps only "123456". In this mode a missing PostalCode is
                    // null and throws NullReferenceException.
                    driverCommand.Append(postalCode.PadLeft(6, '0').Substring(0, 6));
                }

                if (mode == "2")
                {
                    // Mode "2" writes the postal code unchanged at any length. A missing one
                    // writes nothing.
                    driverCommand.Append(postalCode);
                }
                driverCommand.Append(",");
                // Country code and service class are padded to at least three digits, e.g. "44"
                // becomes "044".
                driverCommand.Append(countryCode.PadLeft(3, '0'));
                driverCommand.Append(",");
                driverCommand.Append(serviceClass.PadLeft(3, '0'));
            }

            driverCommand.Append(",");
            driverCommand.Append(printData);

            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddPDF417BarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddPDF417BarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of min module width dimension
            string minModeulWidthDimen = (string)paramsHashTable["MinModuleWidthDimension".ToUpper()];

            // get the values of min module vertical dimension
            string minModeulVerticalDimen = (string)paramsHashTable["MinModuleVerticalDimension".ToUpper()];

            // get the values of security level
            string securityLevel = (string)paramsHashTable["SecurityLevel".ToUpper()];

            // get the values of data code word number per line
            string datacodeWordNoPerLine = (string)paramsHashTable["DataCodeWordNoPerLine".ToUpper()];

            // get the values of line no per symbole
            string lineNoPerSymbole = (string)paramsHashTable["LineNoPerSymbol".ToUpper()];

            string pdfCodeType = "";
            if (paramsHashTable.ContainsKey("PDFCodeType".ToUpper()))
            {// get the values of code type
                pdfCodeType = (string)paramsHashTable["PDFCodeType".ToUpper()];
            }

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            // PDF417 Barcode printing command in SATO is defined as
            // "BK" + 
            // minModeulWidthDimen + 
            // minModeulVerticalDimen + 
            // securityLevel + 
            // datacodeWordNoPerLine +
            // lineNoPerSymbole +
            // printData + 
            // pdfCodeType
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("BK");
            // Module dimensions, data codewords per line and lines per symbol are each padded to
            // two digits, e.g. "3" becomes "03". The security level is written unpadded.
            driverCommand.Append(minModeulWidthDimen.PadLeft(2, '0'));
            driverCommand.Append(minModeulVerticalDimen.PadLeft(2, '0'));
            driverCommand.Append(securityLevel);
            driverCommand.Append(datacodeWordNoPerLine.PadLeft(2, '0'));
            driverCommand.Append(lineNoPerSymbole.PadLeft(2, '0'));
            // This is a four-digit count of the UTF-16 characters in the data, written just before
            // it: 25 characters give "0025". Above 9999 characters the count takes five digits,
            // because PadLeft does not truncate. A missing PrintData throws NullReferenceException
            // here.
            driverCommand.Append(printData.Length.ToString().PadLeft(4, '0'));
            driverCommand.Append(printData);
            // The optional code type goes after the data, not before it. If absent it is "" and
            // adds nothing.
            driverCommand.Append(pdfCodeType);

            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddDataMatrixBarcodeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddDataMatrixBarcodeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of font id
            string fontID = (string)paramsHashTable["FontID".ToUpper()];

            // get the values of error correction level
            string errCorrectionLevel = (string)paramsHashTable["ErrCorrectionLevel".ToUpper()];

            // get the values of cell width size
            string cellWidthSize = (string)paramsHashTable["CellWidthSize".ToUpper()];

            // get the values of cell pitch size
            string cellPitchSize = (string)paramsHashTable["CellPitchSize".ToUpper()];

            // get the values of cell no per line
            string cellNoPerLine = (string)paramsHashTable["CellNoOfOneLine".ToUpper()];

            // get the values of cell line no per symbol
            string cellLineNoPerSybole = (string)paramsHashTable["CellLineNo".ToUpper()];

            // get the values of mirror image
            string mirrorImage = (string)paramsHashTable["MirrorImage".ToUpper()];

            // get the values of guid cell size
            string guidCellSize = (string)paramsHashTable["GuideCellSize".ToUpper()];

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            string sequState = (string)paramsHashTable["SequentialNo".ToUpper()];
            string contentNo = "";
            string IncDecGraph = "";
            string incDecNo = "";
            string digitPos = "";
            string digitNo = "";
            // Generate the Format ID expression.
            // F Format ID (print format No.(variable name))
            // ^ print data shift selection
            // + print data shift direction
            // yyy shift quantity
            // , count method(,) 
            // zz effective digits
            // , leading zero (,)
            // t (+/-)(decimal / hex)
            if (sequState == "1")
            {
                // These five values are read only when sequential numbering is on. Otherwise they
                // stay "", the FX segment is not written, and they need not be sent.
                contentNo = (string)paramsHashTable["ContentNo".ToUpper()];
                IncDecGraph = (string)paramsHashTable["IncDecGraph".ToUpper()];
                incDecNo = (string)paramsHashTable["IncDecNo".ToUpper()];
                digitPos = (string)paramsHashTable["DigitPosition".ToUpper()];
                digitNo = (string)paramsHashTable["DigitNo".ToUpper()];
            }


            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct 
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            if (sequState == "1")
            {
                driverCommand.Append(CommandConstants.ESC); //escape sequence 1
                // Every FX number is padded to three digits, and the direction sign is written
                // unpadded between the content number and the step. ContentNo "1", IncDecGraph
                // "+", IncDecNo "1", DigitPosition "1" and DigitNo "5" give "FX001+001001005".
                driverCommand.Append("FX");
                driverCommand.Append(contentNo.PadLeft(3, '0'));
                driverCommand.Append(IncDecGraph);
                driverCommand.Append(incDecNo.PadLeft(3, '0'));
                driverCommand.Append(digitPos.PadLeft(3, '0'));
                driverCommand.Append(digitNo.PadLeft(3, '0'));

            }

            // Data matrix Barcode printing command in SATO is defined as
            // "BX" +
            // fontID +
            // errCorrectionLevel +
            // cellWidthSize +
            // cellPitchSize +
            // cellNoPerLine +
            // cellLineNoPerSybole +
            // mirrorImage +
            // guidCellSize

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("BX");
            // Font id, error correction, cell width, cell pitch and guide cell size are padded to
            // two digits. The two cell counts are padded to three digits. The mirror image flag is
            // written unpadded.
            driverCommand.Append(fontID.PadLeft(2, '0'));
            driverCommand.Append(errCorrectionLevel.PadLeft(2, '0'));
            driverCommand.Append(cellWidthSize.PadLeft(2, '0'));
            driverCommand.Append(cellPitchSize.PadLeft(2, '0'));
            driverCommand.Append(cellNoPerLine.PadLeft(3, '0'));
            driverCommand.Append(cellLineNoPerSybole.PadLeft(3, '0'));
            driverCommand.Append(mirrorImage);
            driverCommand.Append(guidCellSize.PadLeft(2, '0'));

            // The data goes in its own ESC "DC" segment after the BX settings, not directly after
            // them as in the linear barcodes.
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("DC");
            driverCommand.Append(printData);

            logger.Info("Decoded add barcode command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddKanjiTextCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddKanjiTextCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of char pitch
            string chrPitch = (string)paramsHashTable["ChrPitch".ToUpper()];

            // get the values of horz enlargement
            string horzEnlargement = (string)paramsHashTable["Enlargement-H".ToUpper()];

            // get the values of vert enlargement
            string vertEnlargement = (string)paramsHashTable["Enlargement-V".ToUpper()];

            // get the values of rotation
            string rotation = (string)paramsHashTable["Rotation".ToUpper()];

            // get the values of font type
            string fontType = (string)paramsHashTable["FontType".ToUpper()];

            // get the values of print data
            string printText = (string)paramsHashTable["PrintText".ToUpper()];

            // get the values of smoothing
            string smoothing = (string)paramsHashTable["Smoothing".ToUpper()];

            // get the values of positive highlighting
            string posHighlighting = (string)paramsHashTable["Highlighting".ToUpper()];

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // In the text, graphic and trademark commands the ESC "%" rotation segment comes
            // first, before the position.
            driverCommand.Append("%" + rotation);
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct
            // vertical and horizontal positions.
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("P");
            // Character pitch is padded to two digits. At 1312 the horizontal and vertical
            // enlargements follow as two digits each, e.g. "1" and "2" give "L0102".
            driverCommand.Append(chrPitch.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("L");
            driverCommand.Append(horzEnlargement.PadLeft(2, '0'));
            driverCommand.Append(vertEnlargement.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append(fontType);

            // Maps the two flags to one letter: both "1" gives "K", smoothing only gives "I",
            // highlighting only gives "J", and neither gives "H". Only exact "0" or "1" values
            // match. Anything else, including a missing key, keeps "H".
            string isSmoothHighligth = "H";
            if (smoothing == "1" && posHighlighting == "1")
            {
                isSmoothHighligth = "K";
            }
            if (smoothing == "1" && posHighlighting == "0")
            {
                isSmoothHighligth = "I";
            }
            if (smoothing == "0" && posHighlighting == "1")
            {
                isSmoothHighligth = "J";
            }
            if (smoothing == "0" && posHighlighting == "0")
            {
                isSmoothHighligth = "H";
            }

            // The letter follows the font type in the same segment, and the text comes immediately
            // after it.
            driverCommand.Append(isSmoothHighligth);
            driverCommand.Append(printText);
            logger.Info("Decoded add kanji text command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddCGTextCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddCGTextCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of char pitch
            string chrPitch = (string)paramsHashTable["ChrPitch".ToUpper()];

            // get the values of rotation
            string rotation = (string)paramsHashTable["Rotation".ToUpper()];

            // get the values of size specification
            string sizeSpec = (string)paramsHashTable["SizeSpec".ToUpper()];

            // get the values of horizontal size
            string horizontalSize = (string)paramsHashTable["HorizontalSize".ToUpper()];

            // get the values of vertical size
            string verticalSize = (string)paramsHashTable["VerticalSize".ToUpper()];

            // get the values of font type
            string fontType = (string)paramsHashTable["FontType".ToUpper()];

            // get the values of print data
            string printText = (string)paramsHashTable["PrintText".ToUpper()];

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("%" + rotation);
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct
            // vertical and horizontal positions.
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("P");
            driverCommand.Append(chrPitch.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("RD");
            driverCommand.Append(fontType);
            // The font type is followed by a literal "00" and a comma before the size fields.
            driverCommand.Append("00");
            driverCommand.Append(",");

            // SizeSpec is compared case-insensitively. "DOT" pads both sizes to three digits ("48"
            // becomes "048"). "POINT" writes "P" plus two digits for each ("9" becomes "P09"). Any
            // other value writes no size, leaving an empty field between two commas. A missing
            // SizeSpec throws NullReferenceException at ToUpper.
            if (sizeSpec.ToUpper() == "DOT")
            {
                driverCommand.Append(horizontalSize.PadLeft(3, '0'));
                driverCommand.Append(",");
                driverCommand.Append(verticalSize.PadLeft(3, '0'));
            }
            else if (sizeSpec.ToUpper() == "POINT")
            {
                driverCommand.Append("P");//horizontal point size
                driverCommand.Append(horizontalSize.PadLeft(2, '0'));
                driverCommand.Append(",");
                driverCommand.Append("P");//vertical point size
                driverCommand.Append(verticalSize.PadLeft(2, '0'));
            }
            driverCommand.Append(",");
            driverCommand.Append(printText);
            logger.Info("Decoded add CG text command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddOutlineTextCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddOutlineTextCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of char pitch
            string chrPitch = (string)paramsHashTable["ChrPitch".ToUpper()];

            // get the values of rotation
            string rotation = (string)paramsHashTable["Rotation".ToUpper()];

            // get the values of font width
            string fontWidth = (string)paramsHashTable["FontWidth".ToUpper()];

            // get the values of font height
            string fontHeight = (string)paramsHashTable["FontHeight".ToUpper()];

            // get the values of font shape
            string fontShape = (string)paramsHashTable["FontShape".ToUpper()];

            // get the values of font type
            string fontType = (string)paramsHashTable["FontType".ToUpper()];

            // get the values of print data
            string printText = (string)paramsHashTable["PrintText".ToUpper()];

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("%" + rotation);
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct
            // vertical and horizontal positions.
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("P");
            driverCommand.Append(chrPitch.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // Font type, width, height and shape are comma-separated and unpadded. The text goes
            // into its own ESC "$=" segment after them.
            driverCommand.Append("$");
            driverCommand.Append(fontType);
            driverCommand.Append(",");
            driverCommand.Append(fontWidth);
            driverCommand.Append(",");
            driverCommand.Append(fontHeight);
            driverCommand.Append(",");
            driverCommand.Append(fontShape);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("$=");
            driverCommand.Append(printText);
            logger.Info("Decoded add outline text command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddTextCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddTextCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of char pitch
            string chrPitch = (string)paramsHashTable["ChrPitch".ToUpper()];

            // get the values of horz enlargement
            string horzEnlargement = (string)paramsHashTable["Enlargement-H".ToUpper()];

            // get the values of vert enlargement
            string vertEnlargement = (string)paramsHashTable["Enlargement-V".ToUpper()];

            // get the values of rotation
            string rotation = (string)paramsHashTable["Rotation".ToUpper()];

            // get the values of font type
            string fontType = (string)paramsHashTable["FontType".ToUpper()];

            // get the values of print data
            string printText = (string)paramsHashTable["PrintText".ToUpper()];

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("%" + rotation);
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct
            // vertical and horizontal positions.
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("P");
            driverCommand.Append(chrPitch.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("L");
            driverCommand.Append(horzEnlargement.PadLeft(2, '0'));
            driverCommand.Append(vertEnlargement.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // Font type and text form one segment with no separator between them.
            driverCommand.Append(fontType);
            driverCommand.Append(printText);
            logger.Info("Decoded add text command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveRecallGraphicCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveRecallGraphicCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of graphic type
            string graphicType = (string)paramsHashTable["GraphicType".ToUpper()];

            // get the values of horz enlargement
            string horzEnlargement = (string)paramsHashTable["Enlargement-H".ToUpper()];

            // get the values of vert enlargement
            string vertEnlargement = (string)paramsHashTable["Enlargement-V".ToUpper()];

            // get the values of rotation
            string rotation = (string)paramsHashTable["Rotation".ToUpper()];

            // get the values of card slot
            string cardSlot = (string)paramsHashTable["CardSlot".ToUpper()];

            // get the values of register no
            string registerNo = (string)paramsHashTable["RegisterNo".ToUpper()];

            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("%" + rotation);
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct
            // vertical and horizontal positions.
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("L");
            driverCommand.Append(horzEnlargement.PadLeft(2, '0'));
            driverCommand.Append(vertEnlargement.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // ESC "CC" with the card slot comes before the recall, as in every memory-card command
            // in this class.
            driverCommand.Append("CC" + cardSlot);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            // The graphic type is compared case-insensitively: "BMP" selects "GC" and "PCX"
            // selects "PY". Any other type writes no code, so the register number follows the ESC
            // directly. A missing GraphicType throws NullReferenceException.
            if (graphicType.ToUpper() == "BMP")
                driverCommand.Append("GC");
            else if (graphicType.ToUpper() == "PCX")
                driverCommand.Append("PY");

            // The register number is padded to three digits, e.g. "5" becomes "005".
            driverCommand.Append(registerNo.PadLeft(3, '0'));
            logger.Info("Decoded recall bmp graphic command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DerivePrintMemCardStautsCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DerivePrintMemCardStautsCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // get the values of card slot
            string cardSlot = (string)paramsHashTable["CardSlot".ToUpper()];

            // Takes only the card slot. The slot segment is followed by ESC "BJS".
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("CC" + cardSlot);
            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("BJS");

            logger.Info("Decoded print memory card status command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveMemCardDefaultCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveMemCardDefaultCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // get the values of card slot
            string cardSlot = (string)paramsHashTable["CardSlot".ToUpper()];

            // get the values of user ID
            string userID = (string)paramsHashTable["UserId".ToUpper()];

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("CC" + cardSlot);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // The user id follows "BJF" unpadded. A missing UserId writes nothing.
            driverCommand.Append("BJF");
            driverCommand.Append(userID);

            logger.Info("Decoded format memory card command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveClearMemCardContentCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveClearMemCardContentCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // get the values of card slot
            string cardSlot = (string)paramsHashTable["CardSlot".ToUpper()];

            // get the values of item to clear
            string itemToClear = (string)paramsHashTable["ItemToClear".ToUpper()];

            string registerNo = "";
            // This key is optional and must be sent spelled exactly as here, apart from case.
            if (paramsHashTable.ContainsKey("RegistereNoToClear".ToUpper()))
            {
                registerNo = (string)paramsHashTable["RegistereNoToClear".ToUpper()];
            }

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("CC" + cardSlot);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("*" + itemToClear);

            // The register part is written only when non-empty, as a comma and three digits: "5"
            // gives ",005".
            if (registerNo.Length > 0)
            {
                driverCommand.Append(",");
                driverCommand.Append(registerNo.PadLeft(3, '0'));
            }
            logger.Info("Decoded clear memory card content command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveRecallOverlayCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveRecallOverlayCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // get the values of card slot
            string cardSlot = (string)paramsHashTable["CardSlot".ToUpper()];

            // get the values of register no
            string registerNo = (string)paramsHashTable["RegisterNo".ToUpper()];

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("CC" + cardSlot);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            // The register number is written unpadded after "&R,".
            driverCommand.Append("&R," + registerNo);
            logger.Info("Decoded recall overlay command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveRegisterOverlayCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveRegisterOverlayCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // get the values of card slot
            string cardSlot = (string)paramsHashTable["CardSlot".ToUpper()];

            // get the values of register no
            string registerNo = (string)paramsHashTable["RegisterNo".ToUpper()];

            // get the values of horizontal window size
            string horizontalWindowSize = "";
            if (paramsHashTable.ContainsKey("HorizontalWindowSize".ToUpper()))
            {
                horizontalWindowSize = (string)paramsHashTable["HorizontalWindowSize".ToUpper()];
            }
            // get the values of vertical window size
            string verticalWindowSize = "";
            if (paramsHashTable.ContainsKey("VerticalWindowSize".ToUpper()))
            {
                verticalWindowSize = (string)paramsHashTable["VerticalWindowSize".ToUpper()];
            }

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("CC" + cardSlot);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("&S," + registerNo);
            // The window sizes are written only as a pair. Sending just one of them drops it.
            if ((horizontalWindowSize.Length > 0) && (verticalWindowSize != null && verticalWindowSize.Length > 0))
            {
                driverCommand.Append("," + horizontalWindowSize);
                driverCommand.Append("," + verticalWindowSize);
            }
            logger.Info("Decoded register overlay command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveRecallFormatCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveRecallFormatCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // encode the field 1... to field 99 in the page

            // get the values of card slot
            string cardSlot = (string)paramsHashTable["CardSlot".ToUpper()];

            // get the values of register no
            string registerNo = (string)paramsHashTable["RegisterNo".ToUpper()];

            // Slot n-1 holds the value of key "Field{n}Value" for n from 1 to 99, matched
            // case-insensitively. Slots are set to "" first so that every slot can be tested
            // below.
            string[] fieldValue = new string[99];
            for (int fieldNo = 1; fieldNo <= 99; fieldNo++)
            {
                fieldValue[fieldNo - 1] = "";
                if (paramsHashTable.ContainsKey(("Field" + fieldNo.ToString() + "Value").ToUpper()))
                {
                    fieldValue[fieldNo - 1] = (string)paramsHashTable[("Field" + fieldNo.ToString() + "Value").ToUpper()];
                }
            }

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("CC" + cardSlot);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            // The register number is padded to two digits, e.g. "3" becomes "03".
            driverCommand.Append("YR," + registerNo.PadLeft(2, '0'));

            for (int fieldNo = 1; fieldNo <= 99; fieldNo++)
            {
                // Absent or empty fields are skipped, so the field numbers sent can have gaps.
                // Field numbers are written unpadded, e.g. "/D,7,". A key present with a null
                // value makes Length throw NullReferenceException.
                if (fieldValue[fieldNo - 1].Length > 0)
                {
                    driverCommand.Append(CommandConstants.ESC);
                    driverCommand.Append("/D," + fieldNo.ToString() + ",");
                    driverCommand.Append(fieldValue[fieldNo - 1]);
                }
            }
            logger.Info("Decoded recall format command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveCalendarSettingCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveCalendarSettingCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // get the values of year
            string year = (string)paramsHashTable["Year".ToUpper()];

            // get the values of month
            string month = (string)paramsHashTable["Month".ToUpper()];

            // get the values of day
            string day = (string)paramsHashTable["Day".ToUpper()];

            // get the values of hour
            string hour = (string)paramsHashTable["Hour".ToUpper()];

            // get the values of minute
            string minute = (string)paramsHashTable["Minute".ToUpper()];

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("WT");
            // Year, month, day, hour and minute are each padded to two digits in that order, e.g.
            // "7" becomes "07". A longer value passes whole and shifts every later field.
            driverCommand.Append(year.PadLeft(2, '0'));
            driverCommand.Append(month.PadLeft(2, '0'));
            driverCommand.Append(day.PadLeft(2, '0'));
            driverCommand.Append(hour.PadLeft(2, '0'));
            driverCommand.Append(minute.PadLeft(2, '0'));
            logger.Info("Decoded calendar setting command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveCalendarPrintCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveCalendarPrintCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the font type
            string fontType = (string)paramsHashTable["FontType".ToUpper()];

            // get the values of print content
            string printContent = (string)paramsHashTable["PrintContent".ToUpper()];

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("H" + posX);

            // The font type is its own ESC segment between the position and ESC "WA". This command
            // has no rotation segment.
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append(fontType);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("WA");
            driverCommand.Append(printContent);
            logger.Info("Decoded calendar print command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveAddSequentialNoCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddSequentialNoCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of char pitch
            string chrPitch = (string)paramsHashTable["ChrPitch".ToUpper()];

            // get the values of horz enlargement
            string horzEnlargement = (string)paramsHashTable["Enlargement-H".ToUpper()];

            // get the values of vert enlargement
            string vertEnlargement = (string)paramsHashTable["Enlargement-V".ToUpper()];

            // get the values of printNoIncrement onOff
            string printNoIncrement = (string)paramsHashTable["PrintNoIdenticalInfo".ToUpper()];

            // get the values of incDecSign
            string incDecSign = (string)paramsHashTable["IncDecSign".ToUpper()];

            // get the values of incDecValue
            string incDecValue = (string)paramsHashTable["IncDecValue".ToUpper()];

            // get the values of effective digit
            string effectiveDigit = "8";
            if (paramsHashTable.ContainsKey("EffectiveDigit".ToUpper()))
            {
                effectiveDigit = (string)paramsHashTable["EffectiveDigit".ToUpper()];
            }

            // get the values of invalid 0
            string invalid0 = "0";
            if (paramsHashTable.ContainsKey("InvalidDigit".ToUpper()))
            {
                invalid0 = (string)paramsHashTable["InvalidDigit".ToUpper()];
            }

            // get the values of decimal hex
            string decimalHex = "0";
            if (paramsHashTable.ContainsKey("DecimalHex".ToUpper()))
            {
                decimalHex = (string)paramsHashTable["DecimalHex".ToUpper()];
            }

            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];

            // get the values of font type
            string fontType = (string)paramsHashTable["FontType".ToUpper()];


            // build description string :
            // Two escape sequence indicate that 
            // the characters that follow are text 
            // XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // for scalable font, the horizontal
            // position of print command is set 
            // using HPos-X where the pos-x is in units 
            // of dots with 203 dots/inch printing density

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("P");
            driverCommand.Append(chrPitch.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("L");
            driverCommand.Append(horzEnlargement.PadLeft(2, '0'));
            driverCommand.Append(vertEnlargement.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("F");
            // PrintNoIdenticalInfo, IncDecSign and IncDecValue have no defaults here, unlike the
            // barcode commands. If all three are missing the segment reads "F,8,0,0".
            driverCommand.Append(printNoIncrement);
            driverCommand.Append(incDecSign);
            driverCommand.Append(incDecValue);
            driverCommand.Append(",");
            driverCommand.Append(effectiveDigit);
            driverCommand.Append(",");
            driverCommand.Append(invalid0);
            driverCommand.Append(",");
            driverCommand.Append(decimalHex);
            // The ESC splits the F expression from the font type and data, which form one segment.
            driverCommand.Append(CommandConstants.ESC);// escape code is use to separate the two function codes in the command

            driverCommand.Append(fontType);
            driverCommand.Append(printData);

            logger.Info("Decoded add sequential number command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveRulerAndFramePrintCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveRulerAndFramePrintCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of vertical line width
            string verticalWidth = (string)paramsHashTable["VerticalLineWidth".ToUpper()];

            // get the values of horizontal line width
            string horizontalWidth = (string)paramsHashTable["HorizontalLineWidth".ToUpper()];

            // get the values of vertical offset from print position
            string verticalOffset = (string)paramsHashTable["VerticalLineLength".ToUpper()];

            // get the values of horizontal offset from print position
            string horizontalOffset = (string)paramsHashTable["HorizontalLineLength".ToUpper()];

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct
            // vertical and horizontal positions.
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("FW");
            // Vertical then horizontal width, each padded to two digits. The two lengths after "V"
            // and "H" stay unpadded within the same FW segment.
            driverCommand.Append(verticalWidth.PadLeft(2, '0'));
            driverCommand.Append(horizontalWidth.PadLeft(2, '0'));
            driverCommand.Append("V");
            driverCommand.Append(verticalOffset);
            driverCommand.Append("H");
            driverCommand.Append(horizontalOffset);

            logger.Info("Decoded ruler and frame print command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        public string DeriveSetPrintQtyCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveSetPrintQtyCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // get the values of print Qty
            string printQty = (string)paramsHashTable["Qty".ToUpper()];

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            // The quantity is written unpadded.
            driverCommand.Append("Q" + printQty);

            logger.Info("Decoded set print qty command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        // CUSTOM COMMANDS

        // title : DeriveAddRFIDTagCommand
        // desc  : Add RFID (ISO15693) IP0 command

        public string DeriveAddRFIDTagCommand(VendorSpecificInformation paramsInArray)
        {
            // Has no position or rotation: an optional F expression, then ESC "IP0" and the raw
            // data. Unlike the Gen 2 command, no ";" is added.
            logger.Info("DeriveAddRFIDTagCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);


            // get the values of print data
            string printData = (string)paramsHashTable["PrintData".ToUpper()];
            string sequState = (string)paramsHashTable["SequentialNo".ToUpper()];


            // Process the optional values

            string printNoIncValue = "1";
            string incDecSign = "+";
            string incDecValue = "1";
            string effectiveDigit = "8";
            string invalid0 = "0";
            string decimalHex = "0";

            // Now process the optional parameters. Note that for each of 
            // the boolean parameters we check for the presence since they 
            // are optional parameters. default condition is no processing.

            // Now process optional parameters like printNoIdenticalInfo etc
            if (paramsHashTable.ContainsKey("PrintNoIdenticalInfo".ToUpper()))
            {
                printNoIncValue = (string)paramsHashTable["PrintNoIdenticalInfo".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("IncDecSign".ToUpper()))
            {
                incDecSign = (string)paramsHashTable["IncDecSign".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("IncDecValue".ToUpper()))
            {
                incDecValue = (string)paramsHashTable["IncDecValue".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("EffectiveDigit".ToUpper()))
            {
                effectiveDigit = (string)paramsHashTable["EffectiveDigit".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("InvalidDigit".ToUpper()))
            {
                invalid0 = (string)paramsHashTable["InvalidDigit".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("DecimalHex".ToUpper()))
            {
                decimalHex = (string)paramsHashTable["DecimalHex".ToUpper()];
            }

            // build description string :
            // * XXX + FSR + Fx1x2x3yyy,z,t,u + FSA + r1r2w1w2h1h2 + xxxxyyyyyyyyyyyyyyyyzzz

            // Generate the Format ID expression.
            // F Format ID (print format No.(variable name))
            // ^ print data shift selection
            // + print data shift direction
            // yyy shift quantity
            // , count method(,) 
            // zz effective digits
            // , leading zero (,)
            // t (+/-)(decimal / hex)
            if (sequState == "1")
            {
                driverCommand.Append(CommandConstants.ESC); //escape sequence 1
                driverCommand.Append("F");  //F Format ID (print format No.(variable name))
                driverCommand.Append(printNoIncValue);//^ print data shift selection
                driverCommand.Append(incDecSign);//+ print data shift direction
                driverCommand.Append(incDecValue);//yyy shift quantity
                driverCommand.Append(",");//, count method(,) 
                driverCommand.Append(effectiveDigit);//zz effective digits
                driverCommand.Append(",");// leading zero (,)
                driverCommand.Append(invalid0);
                driverCommand.Append(",");// t (+/-)(decimal / hex)
                driverCommand.Append(decimalHex);


            }

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("IP0");

            driverCommand.Append(printData);
            logger.Info("Decoded add RFID tag command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        // title : DeriveAddGen2RFIDTagCommand
        // desc  : Add Gen 2 output data format (EPC Tag Engine)

        public string DeriveAddGen2RFIDTagCommand(VendorSpecificInformation paramsInArray)
        {
            // Builds an optional F expression, then ESC + "IP0" with the tagged fields "e:" (type)
            // and "d:" (EPC data). Extra fields depend on EPCType, and the command ends with ";".
            // Only the types "z", "a" and "c" add fields. Any other type, or a missing one, gives
            // just the e: and d: fields.
            logger.Info("DeriveAddGen2RFIDTagCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // This stays 0 for type "z" and for unknown types, which skips the EPC data length
            // check near the end.
            int addressLength = 0;

            // get the values of epc type
            string epcType = (string)paramsHashTable["EPCType".ToUpper()];

            // get the values of epc data
            string epcData = "";

            // get the values of kill code
            string killCode = "";

            // get the values of access code
            string accessCode = "";

            // get the values of TID data
            string tidData = "";

            // get the values of user memory
            string userMemory = "";

            // get the values of locking of block
            string lockingOfBlock = "";

            // get the values of EPC filter value
            string epcFilterValue = "";

            // get the values of serial reference
            string serialRef = "";

            // get the values of item reference
            string itemRef = "";

            // get the values of company prefix
            string companyPrefix = "";

            // get the values of serial no
            string serialNo = "";

            // get the values of sequential state
            string sequState = (string)paramsHashTable["SequentialNo".ToUpper()];

            // Process the optional values

            string printNoIncValue = "1";
            string incDecSign = "+";
            string incDecValue = "1";
            string effectiveDigit = "8";
            string invalid0 = "0";
            string decimalHex = "0";

            // Now process the optional parameters. Note that for each of 
            // the boolean parameters we check for the presence since they 
            // are optional parameters. default condition is no processing.

            // Now process optional parameters like printNoIdenticalInfo etc
            if (paramsHashTable.ContainsKey("PrintNoIdenticalInfo".ToUpper()))
            {
                printNoIncValue = (string)paramsHashTable["PrintNoIdenticalInfo".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("IncDecSign".ToUpper()))
            {
                incDecSign = (string)paramsHashTable["IncDecSign".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("IncDecValue".ToUpper()))
            {
                incDecValue = (string)paramsHashTable["IncDecValue".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("EffectiveDigit".ToUpper()))
            {
                effectiveDigit = (string)paramsHashTable["EffectiveDigit".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("InvalidDigit".ToUpper()))
            {
                invalid0 = (string)paramsHashTable["InvalidDigit".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("DecimalHex".ToUpper()))
            {
                decimalHex = (string)paramsHashTable["DecimalHex".ToUpper()];
            }

            // build description string :
            // * XXX + FSR + Fx1x2x3.... + xxxxyyyyyyyyyyyyyyyyzzz

            // Generate the Format ID expression.
            // F Format ID (print format No.(variable name))
            // ^ print data shift selection
            // + print data shift direction
            // yyy shift quantity
            // , count method(,) 
            // zz effective digits
            // , leading zero (,)
            // t (+/-)(decimal / hex)

            if (sequState == "1")
            {
                // The F expression comes before ESC "IP0". With all defaults it reads
                // "F1+1,8,0,0".
                driverCommand.Append(CommandConstants.ESC); //escape sequence 1
                driverCommand.Append("F");  //F Format ID (print format No.(variable name))
                driverCommand.Append(printNoIncValue);//^ print data shift selection
                driverCommand.Append(incDecSign);//+ print data shift direction
                driverCommand.Append(incDecValue);//yyy shift quantity
                driverCommand.Append(",");//, count method(,) 
                driverCommand.Append(effectiveDigit);//zz effective digits
                driverCommand.Append(",");// leading zero (,)
                driverCommand.Append(invalid0);
                driverCommand.Append(",");// t (+/-)(decimal / hex)
                driverCommand.Append(decimalHex);


            }

            // The tag fields are read after the F expression has been appended. Only the append
            // order inside driverCommand shapes the output, so these reads can move without
            // changing the result.
            if (paramsHashTable.ContainsKey("EPCData".ToUpper()))
            {
                // decode the value for EPC Data
                epcData = (string)paramsHashTable["EPCData".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("KillCode".ToUpper()))
            {
                // decode the value for Kill Code
                killCode = (string)paramsHashTable["KillCode".ToUpper()];
            }


            if (paramsHashTable.ContainsKey("AccessCode".ToUpper()))
            {
                // decode the value for Access Code
                accessCode = (string)paramsHashTable["AccessCode".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("TIDData".ToUpper()))
            {
                // decode the value for TID Data
                tidData = (string)paramsHashTable["TIDData".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("UserMemory".ToUpper()))
            {
                // decode the value for UserMemory
                userMemory = (string)paramsHashTable["UserMemory".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("LockingOfBlock".ToUpper()))
            {
                // decode the value for LockingOfBlock
                lockingOfBlock = (string)paramsHashTable["LockingOfBlock".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("FilterValue".ToUpper()))
            {
                // decode the value for FilterValue
                epcFilterValue = (string)paramsHashTable["FilterValue".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("SerialRef".ToUpper()))
            {
                // decode the value for SerialRef
                serialRef = (string)paramsHashTable["SerialRef".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("ItemRef".ToUpper()))
            {
                // decode the value forItemRef
                itemRef = (string)paramsHashTable["ItemRef".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("CompanyPrefix".ToUpper()))
            {
                // decode the value for CompanyPrefix
                companyPrefix = (string)paramsHashTable["CompanyPrefix".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("SerialNo".ToUpper()))
            {
                // decode the SerialNo
                serialNo = (string)paramsHashTable["SerialNo".ToUpper()];
            }

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("IP0");

            // EPCType is read without a presence check. If it is missing, the value is null, which
            // writes a bare "e:" and matches none of the type branches below.
            driverCommand.Append("e:" + epcType);
            driverCommand.Append(",");
            driverCommand.Append("d:" + epcData);

            // process accoring to the header type
            if (epcType == "z")
            {
                // For type "z" each optional field is written only when non-empty, with its comma
                // in front. Absent fields therefore leave no empty slot.
                if (killCode.Length > 0)
                {
                    driverCommand.Append(",");
                    driverCommand.Append("k:" + killCode);
                }
                if (accessCode.Length > 0)
                {

                    driverCommand.Append(",");
                    driverCommand.Append("a:" + accessCode);
                }
                if (tidData.Length > 0)
                {

                    driverCommand.Append(",");
                    driverCommand.Append("i:" + tidData);
                }
                if (userMemory.Length > 0)
                {

                    driverCommand.Append(",");
                    driverCommand.Append("u:" + userMemory);
                }

                if (lockingOfBlock.Length > 0)
                {

                    driverCommand.Append(",");
                    driverCommand.Append("m:" + lockingOfBlock);
                }
            }
            else if (epcType == "a")
            {
                // For types "a" and "c" every field is written even when empty. If FilterValue was
                // not sent, this gives "f:" with nothing after it.
                driverCommand.Append(",");
                driverCommand.Append("f:" + epcFilterValue);
                driverCommand.Append(",");
                driverCommand.Append("s:" + serialRef);
                driverCommand.Append(",");
                driverCommand.Append("c:" + companyPrefix);
                // Both values must parse as integers. int.Parse throws FormatException when either
                // is absent (left as "") or not numeric. With CompanyPrefix "7" and SerialRef "5",
                // the EPC data must be exactly 12 characters long.
                addressLength = int.Parse(companyPrefix) + int.Parse(serialRef);
            }
            else if (epcType == "c")
            {
                driverCommand.Append(",");
                driverCommand.Append("f:" + epcFilterValue);
                driverCommand.Append(",");
                driverCommand.Append("c:" + companyPrefix);
                driverCommand.Append(",");
                driverCommand.Append("t:" + itemRef);
                driverCommand.Append(",");
                driverCommand.Append("n:" + serialNo);


                // Same rule as type "a", with ItemRef in place of SerialRef. CompanyPrefix "7"
                // with ItemRef "6" requires exactly 13 characters of EPC data.
                addressLength = int.Parse(companyPrefix) + int.Parse(itemRef);
            }

            if (addressLength > 0)
            {
                // The exception is thrown after the text is built but before it is logged or
                // returned, so a length mismatch yields no command at all. A sum of 0 or less
                // disables the check.
                if (epcData.Length != addressLength)
                    throw new Exception("Invalid EPC data length");
            }
            driverCommand.Append(";");

            logger.Info("Decoded add Gen 2 RFID tag command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        // title : DeriveGetModuleStatusCommand
        // desc  : Get Module Status IP3 command

        public string DeriveGetModuleStatusCommand()
        {
            logger.Info("DeriveGetModuleStatusCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // Bracketed by ESC "A" and ESC "Z", as is DeriveSwitchModeCommand, while the other
            // Derive methods return fragments without this pair. Takes no parameters.
            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("A");
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("IP3");
            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("Z");
            logger.Info("Decoded get module status command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        //set antenna output power
        //* XXX + IP5xxx;
        public string DeriveSetAntennaOutputPowerCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveSetAntennaOutputPowerCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // get the values of output power
            string outputPower = (string)paramsHashTable["OutputPower".ToUpper()];


            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("IP5");
            // Output power is padded to three digits, e.g. "5" becomes "005".
            driverCommand.Append(outputPower.PadLeft(3, '0'));
            logger.Info("Decoded set antenna output power command : " + driverCommand.ToString());
            return driverCommand.ToString();

        }

        //rfid configuration
        //* XXX + IP4lllllllll;
        public string DeriveRfidConfigurationCommand(VendorSpecificInformation paramsInArray)
        {
            // Builds ESC + "IP4", then each optional setting that was sent, comma-separated, then
            // ";". Each setting is a two-letter tag and a colon. Protocol "1" with TagOffset "5"
            // gives "IP4Ps:1,To:005;". With no settings at all the result is "IP4;".
            logger.Info("DeriveRfidConfigurationCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            string protocol = "";
            string tagBitArea = "";
            string internalRetry = "";
            string errorAction = "";
            string maxErrorCount = "";
            string errorSlash = "";
            string errorSignalOutput = "";
            string pulseLength = "";
            string tagOffset = "";


            if (paramsHashTable.ContainsKey("Protocol".ToUpper()))
            {
                protocol = (string)paramsHashTable["Protocol".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("TagBitArea".ToUpper()))
            {
                tagBitArea = (string)paramsHashTable["TagBitArea".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("InternalRetry".ToUpper()))
            {
                internalRetry = (string)paramsHashTable["InternalRetry".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("ErrorAction".ToUpper()))
            {
                errorAction = (string)paramsHashTable["ErrorAction".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("MaxErrorCount".ToUpper()))
            {
                maxErrorCount = (string)paramsHashTable["MaxErrorCount".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("ErrorSlash".ToUpper()))
            {
                errorSlash = (string)paramsHashTable["ErrorSlash".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("ErrorSignalOutput".ToUpper()))
            {
                errorSignalOutput = (string)paramsHashTable["ErrorSignalOutput".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("PulseLength".ToUpper()))
            {
                pulseLength = (string)paramsHashTable["PulseLength".ToUpper()];
            }

            if (paramsHashTable.ContainsKey("TagOffset".ToUpper()))
            {
                tagOffset = (string)paramsHashTable["TagOffset".ToUpper()];
            }

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("IP4");
            if (protocol.Length > 0)
            {
                driverCommand.Append("Ps:" + protocol);
            }
            // A comma is added only when something already follows the prefix and the text does
            // not already end in a comma. The 4 is the length of ESC plus "IP4" when ESC is a
            // single character, so no comma is placed straight after the prefix. The same check
            // runs after every setting, so empty settings between filled ones leave exactly one
            // comma, not a run of them.
            if (((driverCommand.ToString()).Length > 4) && (driverCommand.ToString()[driverCommand.ToString().Length - 1] != ','))
            {
                driverCommand.Append(",");
            }

            if (tagBitArea.Length > 0)
            {
                driverCommand.Append("Tb:" + tagBitArea);
            }
            if (((driverCommand.ToString()).Length > 4) && (driverCommand.ToString()[driverCommand.ToString().Length - 1] != ','))
            {
                driverCommand.Append(",");
            }

            if (internalRetry != null && internalRetry.Length > 0)
            {
                driverCommand.Append("Mr:" + internalRetry);
            }
            if (((driverCommand.ToString()).Length > 4) && (driverCommand.ToString()[driverCommand.ToString().Length - 1] != ','))
            {
                driverCommand.Append(",");
            }

            if (errorAction.Length > 0)
            {
                driverCommand.Append("Ed:" + errorAction);
            }
            if (((driverCommand.ToString()).Length > 4) && (driverCommand.ToString()[driverCommand.ToString().Length - 1] != ','))
            {
                driverCommand.Append(",");
            }
            if (maxErrorCount.Length > 0)
            {
                // MaxErrorCount is padded to two digits ("7" becomes "07"), and PulseLength and
                // TagOffset to three ("7" becomes "007"). PadLeft never truncates, so longer
                // values pass through whole.
                driverCommand.Append("Ec:" + maxErrorCount.PadLeft(2, '0'));
            }
            if (((driverCommand.ToString()).Length > 4) && (driverCommand.ToString()[driverCommand.ToString().Length - 1] != ','))
            {
                driverCommand.Append(",");
            }
            if (errorSlash.Length > 0)
            {
                driverCommand.Append("Es:" + errorSlash);
            }
            if (((driverCommand.ToString()).Length > 4) && (driverCommand.ToString()[driverCommand.ToString().Length - 1] != ','))
            {
                driverCommand.Append(",");
            }
            if (errorSignalOutput.Length > 0)
            {
                driverCommand.Append("Eo:" + errorSignalOutput);
            }
            if (((driverCommand.ToString()).Length > 4) && (driverCommand.ToString()[driverCommand.ToString().Length - 1] != ','))
            {
                driverCommand.Append(",");
            }
            if (pulseLength.Length > 0)
            {
                driverCommand.Append("Pl:" + pulseLength.PadLeft(3, '0'));
            }
            if (((driverCommand.ToString()).Length > 4) && (driverCommand.ToString()[driverCommand.ToString().Length - 1] != ','))
            {
                driverCommand.Append(",");
            }
            if (tagOffset.Length > 0)
            {
                driverCommand.Append("To:" + tagOffset.PadLeft(3, '0'));
            }
            // The separator checks leave a trailing comma whenever the last filled setting is not
            // TagOffset, e.g. "IP4Ps:1," when only Protocol is sent. Dropping one character here
            // removes that comma before ";" is added.
            if (driverCommand[driverCommand.Length - 1] == ',')
            {
                driverCommand.Length--;
            }

            driverCommand.Append(";");
            logger.Info("Decoded rfid configuration command : " + driverCommand.ToString());
            return driverCommand.ToString();

        }

        // title : DeriveAddEPCTrademarkCommand
        // desc  : add EPC trademark TM command

        public string DeriveAddEPCTrademarkCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveAddEPCTrademarkCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // Get the mandatory Print position
            string posX = (string)paramsHashTable["Pos-X".ToUpper()];
            string posY = (string)paramsHashTable["Pos-Y".ToUpper()];

            // get the values of horz enlargement
            string horzEnlargement = (string)paramsHashTable["Enlargement-H".ToUpper()];

            // get the values of vert enlargement
            string vertEnlargement = (string)paramsHashTable["Enlargement-V".ToUpper()];

            // get the values of rotation
            string rotation = (string)paramsHashTable["Rotation".ToUpper()];

            // The logo id defaults to "1" when absent and is written unpadded after "TM".
            string logoID = "1";
            if (paramsHashTable.ContainsKey("LogoIDNo".ToUpper()))
            {
                logoID = (string)paramsHashTable["LogoIDNo".ToUpper()];
            }

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("%" + rotation);
            // IMPORTANT NOTE: ESC V signifying the start of a command
            // is appended within the barcode command so that
            // separate ESC V ESC H can be used to place
            // each data in the command set in the correct
            // vertical and horizontal positions.
            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("V" + posY);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("H" + posX);

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1

            driverCommand.Append("L");
            driverCommand.Append(horzEnlargement.PadLeft(2, '0'));
            driverCommand.Append(vertEnlargement.PadLeft(2, '0'));

            driverCommand.Append(CommandConstants.ESC); //escape sequence 1
            driverCommand.Append("TM");
            driverCommand.Append(logoID);
            logger.Info("Decoded add EPF trademark command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        // title : DeriveStartReadTagDataAndPrintCommand
        // desc  : Start read tag data and print TU command

        public string DeriveStartReadTagDataAndPrintCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveStartReadTagDataAndPrintCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            string blockNo = (string)paramsHashTable["BlockNo".ToUpper()];

            string startMemoryAddress = (string)paramsHashTable["StartMemoryAddress".ToUpper()];

            string endMemoryAddress = (string)paramsHashTable["EndMemoryAddress".ToUpper()];

            string ID = (string)paramsHashTable["ID".ToUpper()];

            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("TU");
            // A fixed "1," is followed by the block padded to two digits, start and end addresses
            // padded to three each, and the ID unpadded. Block "1", start "0" and end "12" give
            // "TU1,01000012".
            driverCommand.Append("1,");
            driverCommand.Append(blockNo.PadLeft(2, '0'));
            driverCommand.Append(startMemoryAddress.PadLeft(3, '0'));
            driverCommand.Append(endMemoryAddress.PadLeft(3, '0'));
            driverCommand.Append(ID);
            logger.Info("Decoded start read tag data and print command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        // title : DeriveEndReadTagDataAndPrintCommand
        // desc  : End read tag data and print TU command
        public string DeriveEndReadTagDataAndPrintCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveEndReadTagDataAndPrintCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            DecodeCustomCommandParams(paramsInArray);

            // The table decoded above is discarded. Decoding still runs, so duplicate keys or
            // non-string values throw even though this command takes no parameters.
            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("TU");
            driverCommand.Append("0");
            logger.Info("Decoded end read tag data and print command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        // title : DeriveMemoryAreaEnlargeCommand
        // desc  : Memory area enlarge EX command

        public string DeriveMemoryAreaEnlargeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveMemoryAreaEnlargeCommand called");

            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            string slotNo = (string)paramsHashTable["SlotNo".ToUpper()];

            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("EX");
            // The slot number is written unpadded.
            driverCommand.Append(slotNo);
            logger.Info("Decoded memory area enlarge command : " + driverCommand.ToString());
            return driverCommand.ToString();

        }

        // title : DeriveSetLabelSizeCommand
        // desc  : Set label size "A1xxxxyyyy" command

        public string DeriveSetLabelSizeCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveSetLabelSizeCommand called");
            // Declare a string builder object to compose command : "err + V + Pos-Y + err + HPos-X + err + Fx1x2x3yyy,z,t,u + C(B1/B2) + r1r2w1w2h1h2 + s*s" .
            // Append method is used to reduce the overhead of repeatedly creating new strings.
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            // get the values of the label size
            string verticalLabelSize = (string)paramsHashTable["VerticalLabelSize".ToUpper()];
            string horizontalLabelSize = (string)paramsHashTable["HorizontalLabelSize".ToUpper()];

            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("A1");
            // Vertical size comes before horizontal, each padded to four digits, e.g. "800"
            // becomes "0800".
            driverCommand.Append(verticalLabelSize.PadLeft(4, '0'));
            driverCommand.Append(horizontalLabelSize.PadLeft(4, '0'));
            logger.Info("Decoded set label size command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        // DeriveSwitchMode
        public string DeriveSwitchModeCommand(bool sbplMode)
        {
            // This is the only method that does not log. True writes "CH1" and false writes "CH0".
            StringBuilder driverCommand = new StringBuilder();

            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("A");
            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("CH");
            driverCommand.Append(sbplMode ? "1" : "0");

            driverCommand.Append(CommandConstants.ESC);
            driverCommand.Append("Z");

            return driverCommand.ToString();
        }

        internal string DeriveSndSbplCommand(VendorSpecificInformation paramsInArray)
        {
            logger.Info("DeriveSndSbplCommand called");
            StringBuilder driverCommand = new StringBuilder();

            // decode the parameters passed into the function decoded into key value pair
            System.Collections.Hashtable paramsHashTable = DecodeCustomCommandParams(paramsInArray);

            string cmd = (string)paramsHashTable["Cmd".ToUpper()];
            // Cmd is passed through verbatim with no ESC added. A missing Cmd yields the empty
            // string.
            driverCommand.Append(cmd);
            logger.Info("Decoded send sbpl command : " + driverCommand.ToString());
            return driverCommand.ToString();
        }

        /// <summary>
        /// Enclose barcode print data based on the barcode type
        /// </summary>
        /// <param name="barcodeType"></param>
        /// <param name="printData"></param>
        /// <returns></returns>
        private string EncloseBarcodePrintData(string barcodeType, string printData)
        {
            // Only types "0" and "1" get an enclosing character, "A" and "*". Every other type,
            // including null, gets "", which returns printData unchanged.
            string enclosedChar = "";

            switch (barcodeType)
            {
                case "0":
                    enclosedChar = "A";
                    break;
                case "1":
                    enclosedChar = "*";
                    break;
                default:
                    enclosedChar = "";
                    break;
            }
            return enclosedChar + printData + enclosedChar;
        }

        /// <summary>
        /// Get the enclosing character based on the barcode type
        /// </summary>
        /// <param name="barcodeType"></param>
        /// <returns></returns>
        private string EncloseBarcodePrintData(string barcodeType)
        {
            // Returns just the enclosing character, with the same mapping as the overload above.
            string enclosedChar = "";

            switch (barcodeType)
            {

                case "0":
                    enclosedChar = "A";
                    break;
                case "1":
                    enclosedChar = "*";
                    break;
                default:
                    enclosedChar = "";
                    break;
            }
            return enclosedChar;
        }

        // Following are the utility funtions used by the driver

        #region Utility Functions

        /// <summary>
        /// Decode the custom command parameters into a hash table keyed by the upper case parameter name
        /// </summary>
        /// <param name="paramsInArray"></param>
        /// <returns></returns>
        internal System.Collections.Hashtable DecodeCustomCommandParams(VendorSpecificInformation paramsInArray)
        {
            // Every Derive method passes its parameters through here. Keys are stored upper-cased
            // and every lookup also calls ToUpper on its key name, so names match whatever their
            // case. Both sides use the same culture-sensitive ToUpper, so they always agree with
            // each other.
            System.Collections.Hashtable paramsHashTable = new System.Collections.Hashtable();

            string[] keys, values;

            // The arrays are sized to the pair count, and the loop runs once per pair, so index
            // never passes the end. An empty collection gives an empty table, and every later
            // lookup in it returns null.
            if (paramsInArray.Count > 0)
            {
                keys = new string[paramsInArray.Count];
                values = new string[paramsInArray.Count];
            }
            else
            {
                keys = new string[0];
                values = new string[0];
            }

            int index = 0;
            
            // Hashtable.Add throws ArgumentException on a repeated key. Two parameters whose names
            // differ only in case, such as "Pos-X" and "POS-X", therefore make the whole command
            // fail. The (string) cast throws InvalidCastException for a value that is not a
            // string. A null value is stored as null.
            foreach (System.Collections.Generic.KeyValuePair<string, object> paramsPair in paramsInArray)
            {
                keys[index] = paramsPair.Key;
                values[index] = (string)paramsPair.Value;
                paramsHashTable.Add(keys[index].ToUpper(), values[index]);
                index++;
            }

            // Missing keys are not reported here, because the Hashtable indexer returns null for
            // them. A missing required parameter shows up later in one of two ways. It throws
            // NullReferenceException at PadLeft, Trim, ToUpper or Length. Otherwise it simply
            // vanishes, because StringBuilder.Append of a null string writes nothing.
            return paramsHashTable;

        }

        /// <summary>
        /// Returns the value of the first pair the enumerator yields and ignores its key and every
        /// later pair. An empty collection returns the empty string.
        /// </summary>
        internal string GetSingleParamValue(VendorSpecificInformation paramsInArray)
        {
            string pairValue = "";
            string[] keys, values;

            if (paramsInArray.Count > 0)
            {
                keys = new string[paramsInArray.Count];
                values = new string[paramsInArray.Count];
            }
            else
            {
                keys = new string[0];
                values = new string[0];
            }

            int index = 0;
            System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, object>> enumerator = paramsInArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                System.Collections.Generic.KeyValuePair<string, object> paramsPair = enumerator.Current;

                keys[index] = paramsPair.Key;
                // The cast rule is the same as in DecodeCustomCommandParams: a value that is not a
                // string throws InvalidCastException.
                values[index] = (string)paramsPair.Value;
                pairValue = values[index];
                // The break ends the loop after one pair, so only the first slot of keys and
                // values is ever written.
                break;
            }

            return pairValue;
        }

        #endregion

    }
}
