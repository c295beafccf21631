/*
 * Checks vendor-specific command requests against the CustomCommandAttribute and
 * ParameterAttribute metadata placed on public members of CommandConstants, read through
 * reflection. VerifyCommandParameters finds the member whose command name matches without regard
 * to case. It then checks each supplied parameter for length, data type and allowed values. Last,
 * it requires every declared parameter absent from the request to be optional, which may depend on
 * other supplied values. It returns the first failure message, or "" on success. GetCommandHelp
 * and GetCommandList read the same metadata to build help text and a table of names and
 * descriptions.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO.SensorServices.Rfid.Client;
using System.Reflection;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{    
    // This is a class library to verify the command request parameters against the command attributes
	public class CommandVerifier  
	{
        /// <summary>
        /// Receives Info tracing from every public method, and is also handed to CommandHelper.
        /// </summary>
        private ILogger logger;
        /// <summary>
        /// Built in the constructor with the same logger, and used only in step 4 to turn the
        /// request into a Hashtable for the optional-condition checks.
        /// </summary>
        private CommandHelper cmdHelper;

        public CommandVerifier(ILogger logger)
        {
            this.logger = logger;
            cmdHelper = new CommandHelper(this.logger);
        }

        // returns string values if any parameter verification fails, else
        // returns empty string ("")

        public string VerifyCommandParameters(string commandName, VendorSpecificInformation paramsInArray)
        {
            // A null request is treated as an empty set, so a command whose declared parameters
            // are all optional passes with no parameters.
            if (paramsInArray == null)
                paramsInArray = new VendorSpecificInformation();
            logger.Info("VerifyCommandParameters called ");
            logger.Info("Command : " + commandName);
            logger.Info("Parameters : ");
            foreach (KeyValuePair<string,object> param in paramsInArray)
            {
                logger.Info("    Key : " + param.Key + "  Value : " + param.Value);
            }
            // Step 1: check the commandname and retrieve the member defining it
                if (!this.IsCustomCommandExist(commandName))
                    return "'" + commandName + "' does not exist in vendor defined commands";
                // GetCustomMember treats an empty name as matching any command, so the check above
                // is what rejects "" unless a command is actually named "". This second check
                // guards the reflection lookups that follow.
                if (this.GetCustomMember(commandName) == null)
                    return "'" + commandName + "' does not exist in vendor defined commands";
            // Step 2: set up the arrays for names and requestvalues to compare against command parameters
                string[] paramNames;
                string[] paramValues;
                // Both branches size the arrays to the request count. An empty request gives
                // zero-length arrays, so step 3 does nothing and only step 4 can fail.
                if (paramsInArray.Count > 0)
                {
                    paramNames = new string[paramsInArray.Count];
                    paramValues = new string[paramsInArray.Count];
                }
                else
                {
                    paramNames = new string[0];
                    paramValues = new string[0];
                }
                int i = 0;
                foreach (KeyValuePair<string, object> param in paramsInArray)
                {
                    paramNames[i] = param.Key;
                    // Request values must be strings; a value of another type throws
                    // InvalidCastException here instead of producing a message.
                    paramValues[i] = (string)param.Value;
                    i++;
                }

            // Step 3: iterate thru request params. Ensure that every request param has a corresponding defined param
                for (int j=0; j<paramNames.Length; j++)
                {
                    // retrieve defined param
                    ParameterAttribute configParam = this.GetParameterAttribute(commandName, paramNames[j]);
                    // Names match without regard to case, and checks stop at the first failure.
                    // Example: an INTEGER parameter with PossibleValues "1-100" and value "123"
                    // passes the length and type checks, then fails with the "Invalid parameter
                    // value" message.
                    if (configParam == null)
                        return "Invalid parameter '" + paramNames[j] + "'";
                    
                    // check data length
                    if (!this.IsValidParamDataLength(configParam.Parameter.DataType, configParam.Parameter.MinLength, configParam.Parameter.MaxLength, paramValues[j]))
                        return "Invalid parameter data length. Name : '" + paramNames[j] + "' Value : '" + paramValues[j] + "'";

                    // check datatype
                    if (!this.IsValidParamDataType(configParam.Parameter.DataType, paramValues[j]))
                        return "Invalid parameter data type. Name : '" + paramNames[j] + "' Value : '" + paramValues[j] + "'";

                    // check if the values are in the range specified
                    if (!this.IsValidParamValue(configParam.Parameter.DataType, paramValues[j], configParam.Parameter.PossibleValues))
                        return "Invalid parameter value. Name : '" + paramNames[j] + "' Value : '" + paramValues[j] + "'";
                }

             // step 4: iterate thru defined params. ensure that every param missing from the request is optional
                ParameterAttribute[] configParams = this.GetParameterAttributes(commandName);
                // The command was found in step 1, so GetParameterAttributes returns an array here
                // rather than null.
                foreach (ParameterAttribute configParam in configParams)
                {
                    bool found = false;
                    foreach (string n in paramNames)
                    {
                        // The comparison ignores case, so a declared "Power" is satisfied by a
                        // request key "POWER".
                        if (configParam.Parameter.Name.ToUpper() == n.ToUpper())
                            found = true;
                    }
                    // The condition is only evaluated for missing parameters, and the whole
                    // request is decoded again for each of them.
                    if (!found && !this.IsOptionalParameter(configParam.Parameter.Optional, configParam.Parameter.OptionalCondition, cmdHelper.DecodeCustomCommandParams(paramsInArray)))
                        return "Parameter '" + configParam.Parameter.Name + "' is missing";
                }
            
            // An empty string is the success signal; any other return value is a message for the
            // caller.
            return "";
        }

        /// <summary>
        /// A non-optional parameter is always required, and an optional one with a blank condition
        /// is never required. Otherwise OptionalCondition is a comma-separated list of terms such
        /// as "Mode=Auto" or "Mode&lt;&gt;Off". The parameter stays optional unless a term naming a
        /// supplied parameter is violated. With "Mode=Auto", a request with Mode=Auto or with no
        /// Mode makes it optional, and Mode=Manual makes it required.
        /// </summary>
        private bool IsOptionalParameter(bool optional, string optionalCondition, Hashtable parameters)
        {
            if (!optional)
                return false;
            // The early return below handles the blank case, so from here on the condition has at
            // least one term.
            optionalCondition = optionalCondition.Trim();
            if (optional && optionalCondition.Trim().Length == 0)
                return true;

            string[] conditions;
            string[] names;
            string[] values;
            string[] operators;

            if (optionalCondition.Trim().Length == 0)
            {
                conditions = new string[] { };
                names = new string[] { };
                values = new string[] { };
                operators = new string[] { };
            }
            else
            {
                // Terms are not trimmed, so spaces after a comma become part of the next name. For
                // example, "A=1, B=2" yields the name " B".
                conditions = optionalCondition.Split(new char[] { ',' });
                names = new string[conditions.Length];
                values = new string[conditions.Length];
                operators = new string[conditions.Length];
            }

            for (int i=0; i< conditions.Length; i++)
            {
                // "=" is tried first. A term like "Mode<>Off" has no "=", so it is rewritten to
                // "Mode|Off" with operator "<>". Each term must contain one of the two operators,
                // otherwise there is no '|' and the Substring calls below throw.
                int index = conditions[i].IndexOf("=");
                operators[i] = "=";
                conditions[i] = conditions[i].Replace('=','|');
                if (index < 0)
                {
                    index = conditions[i].IndexOf("<>");
                    operators[i] = "<>";
                    conditions[i] = conditions[i].Replace("<>","|");
                }
                // The name is the text before the first '|' and the value is everything after it,
                // e.g. "Mode|Off" gives "Mode" and "Off".
                names[i] = conditions[i].Substring(0, conditions[i].IndexOf('|'));
                values[i] = conditions[i].Substring(conditions[i].IndexOf('|') + 1);
            }

            bool found = false;
            for (int i=0;i<names.Length;i++)
            {
                // Entries are looked up by upper-cased name, while values are compared with
                // case-sensitive string equality.
                if (parameters.ContainsKey(names[i].ToUpper()))
                {
                    string value = (string)parameters[names[i].ToUpper()];

                    if (operators[i] == "=" && value != values[i])
                        found = true;
                    else if (operators[i] == "<>" && value == values[i])
                        found = true;
                }
                // One violated term is enough to make the parameter required, so scanning stops
                // there.
                if (found)
                    break;
            }
            return !found;
        }

        /// <summary>
        /// INTEGER and LONG values over 19 characters are rejected; Int64.MaxValue has 19 digits,
        /// and a leading sign counts toward the limit. A bound of zero or less is not applied.
        /// Example: with minLength 2 and maxLength 4, "12345" fails and "12" passes.
        /// </summary>
        private bool IsValidParamDataLength(string dataType, int minLength, int maxLength, string value)
        {
            if (dataType.ToUpper() == "INTEGER" || dataType.ToUpper() == "LONG")
            {
                if (value.Length > 19)
                    return false;
            }
            
            if (minLength > 0)
            {
                if (value.Length < minLength)
                    return false;
            }

            if (maxLength > 0)
            {
                if (value.Length > maxLength)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Type names are compared without regard to case. STRING accepts any value, INTEGER and
        /// LONG need a value that Int64.TryParse accepts, and any other declared type rejects every
        /// value.
        /// </summary>
        private bool IsValidParamDataType(string dataType, string value)
        {
            if (dataType.ToUpper() == "STRING")
                return true;
            if (dataType.ToUpper() == "INTEGER" || dataType.ToUpper() == "LONG")
            {
                long n = 0;
                if (Int64.TryParse(value, out n))
                    return true;
            }

            return false;
        }

        // for string datatype, the value should exist in the list of possible values
        // for integer datatype possible values = (value range) or (list of values)

        // for value range, chk only the max and mix of range.
        private bool IsValidParamValue(string dataType, string value, string possibleValues)
        {
            // The type is re-checked first, so the Int64.Parse calls below only see text that
            // TryParse already accepted.
            logger.Info("IsValidParamValue called");
            if (!this.IsValidParamDataType(dataType, value))
                return false;

            if (dataType.ToUpper() == "STRING")
            {
                // A blank PossibleValues means no restriction. Otherwise the value must equal one
                // entry exactly, so "On,Off" accepts "On" but not "on" or " On".
                if (possibleValues.Trim().Length == 0)
                    return true;

                string[] range = possibleValues.Split(new char[] { ',' });
                foreach (string r in range)
                {
                    if (r == value)
                        return true;
                }
                return false;
            }
            // if the dataype of the possible values is integer.
            if (dataType.ToUpper() == "INTEGER" || dataType.ToUpper() == "LONG")
            {
                if (possibleValues.Trim().Length == 0)
                    return true;

                // The search for '-' starts at index 1, so a minus sign on a negative lower bound
                // is not taken as the separator. "-10-10" gives min -10 and max 10, and "-10--5"
                // gives min -10 and max -5. Text without a later dash is treated as a list.
                if (possibleValues.IndexOf('-', 1) > 0)
                {
                    long max = 0;
                    long min = 0;
                    min = Int64.Parse(possibleValues.Substring(0, possibleValues.IndexOf('-', 1)));
                    max = Int64.Parse(possibleValues.Substring(possibleValues.IndexOf('-', 1) + 1));
                    logger.Info("Max value : " + max.ToString());
                    logger.Info("Min value : " + min.ToString());
                    long val = Int64.Parse(value);
                    // Both bounds are inclusive, so with "1-100" both 1 and 100 pass.
                    return (val <= max && val >= min) ? true : false;
                }
                else
                {
                    long val = Int64.Parse(value);
                    // Example: PossibleValues "1,2,4" accepts "4" and rejects "3". Every entry is
                    // parsed with Int64.Parse until a match is found, so a non-numeric entry
                    // throws.
                    string[] range = possibleValues.Split(new char[] { ',' });
                    foreach (string r in range)
                    {
                        long rval = Int64.Parse(r);
                        if (val == rval)
                            return true;
                    }
                }
            }
            // This point is reached when an integer list has no match.
            return false;
        }

        /// <summary>
        /// Uses GetCustomMember, then returns the first CustomCommandAttribute on that member whose
        /// name matches. An empty name returns the first command attribute of the first command
        /// member, which lets GetCommandHelp accept "" as a request for all commands.
        /// </summary>
        private CustomCommandAttribute GetCustomCommandAttribute(string commandName)
        {
            MemberInfo info = GetCustomMember(commandName);
            if (info == null)
                return null;
            CustomCommandAttribute retAttr = null;
            if (Attribute.IsDefined(info, typeof(CustomCommandAttribute)))
            {
                // GetCustomAttributes returns an Array of Attributes
                // applied to the provided member
                foreach (Attribute attr in Attribute.GetCustomAttributes(
                                                info, typeof(CustomCommandAttribute)))
                {
                    CustomCommandAttribute cc = (CustomCommandAttribute)attr;
                    if (commandName.Length == 0 || cc.Command.Name.ToUpper() == commandName.ToUpper())
                    {
                        retAttr = cc;
                        break;
                    }
                }
            }
            return retAttr;
        }

        /// <summary>
        /// Returns the ParameterAttribute on the command's member whose name matches without regard
        /// to case. It returns null for an unknown command or parameter, and step 3 turns that null
        /// into "Invalid parameter".
        /// </summary>
        private ParameterAttribute GetParameterAttribute(string commandName, string paramName)
        {
            MemberInfo info = GetCustomMember(commandName);
            if (info == null)
                return null;

            // GetCustomAttributes returns an Array of Attributes
            // applied to the provided member
            foreach (Attribute attr in Attribute.GetCustomAttributes(
                                            info, typeof(ParameterAttribute)))
            {
                ParameterAttribute p = (ParameterAttribute)attr;
                if (p.Parameter.Name.ToUpper() == paramName.ToUpper())
                {
                    return p;
                }
            }
            return null;
        }

        private ParameterAttribute[] GetParameterAttributes(string commandName)
        {
            MemberInfo info = GetCustomMember(commandName);
            if (info == null)
                return null;

            // Reads every ParameterAttribute on the member without looking at inherited
            // attributes; step 4 walks this array.
            ParameterAttribute[] paramAttrs = (ParameterAttribute[])info.GetCustomAttributes(typeof(ParameterAttribute),false);            
            return paramAttrs;
        }

        /// <summary>
        /// Scans the public members returned by GetMembers for a CustomCommandAttribute whose name
        /// matches without regard to case. Unlike GetCustomMember, an empty name matches only a
        /// command actually named "".
        /// </summary>
        private bool IsCustomCommandExist(string commandName)
        {
            // Get the Type object.
            Type type = typeof(CommandConstants);
            // Iterate through all the members of the class.
            MemberInfo[] members = type.GetMembers();
            foreach (MemberInfo memInfo in members)
            {
                // Determine whether the member is the one applied
                // with CustomCommandAttribute
                if (Attribute.IsDefined(memInfo,typeof(CustomCommandAttribute)))
                {
                    // Get all Attributes applied to the member
                    foreach (Attribute attr in Attribute.GetCustomAttributes(
                                                    memInfo,typeof(CustomCommandAttribute)))
                    {
                        CustomCommandAttribute cc = (CustomCommandAttribute)attr;
                        if (cc.Command.Name.ToUpper() == commandName.ToUpper())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first public member carrying a matching CustomCommandAttribute. An empty
        /// name matches the first command member found.
        /// </summary>
        private MemberInfo GetCustomMember(string commandName)
        {
            // Get the Type object.
            Type type = typeof(CommandConstants);
            // Iterate through all the members of the class.
            MemberInfo[] members = type.GetMembers();
            foreach (MemberInfo memInfo in members)
            {
                // Determine whether the member is the one applied
                // with CustomCommandAttribute
                if (Attribute.IsDefined(memInfo, typeof(CustomCommandAttribute)))
                {
                    // Get all Attributes applied to the member
                    foreach (Attribute attr in Attribute.GetCustomAttributes(
                                                    memInfo, typeof(CustomCommandAttribute)))
                    {
                        CustomCommandAttribute cc = (CustomCommandAttribute)attr;
                        if (commandName.Length == 0 || cc.Command.Name.ToUpper() == commandName.ToUpper())
                        {
                            return memInfo;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A null or empty request means help for every command. For each public member with a
        /// CustomCommandAttribute, the loop builds a syntax line, the description and a block per
        /// parameter. A member whose command attribute names a different command is skipped.
        /// </summary>
        public string GetCommandHelp(string requestedCmdHelp)
        {
            if (requestedCmdHelp == null)
                requestedCmdHelp = "";

            logger.Info("GetCommandHelp called " + requestedCmdHelp);
            // Get the Type object.
            Type type = typeof(CommandConstants);
            // Iterate through all the members of the class.
            MemberInfo[] members = type.GetMembers();
            logger.Info("No of members : " + members.Length.ToString());
            string retStr = "";
            foreach (MemberInfo memInfo in members)
            {
                logger.Info("Member name : " + memInfo.Name);
                // This test does not depend on memInfo, so it admits every member or none. An
                // unknown command name produces no output and ends in "No help available".
                if (GetCustomCommandAttribute(requestedCmdHelp) != null)
                {
                        if (Attribute.IsDefined(memInfo, typeof(CustomCommandAttribute)))
                        {
                            logger.Info("Custom attribute defined");
                        }
                        else
                        {
                            logger.Info("No custom attribute defined");
                        }

                        // Determine whether the member is the one applied
                        // with CustomCommandAttribute
                        if (Attribute.IsDefined(memInfo, typeof(CustomCommandAttribute)))
                        {
                            string resName = "";
                            string resDescription = "";
                            string resParamStr = "";
                            string resSchema = "";
                            bool right = true;
                            // Get all Attributes applied to the member
                            foreach (Attribute attr in Attribute.GetCustomAttributes(memInfo))
                            {
                                // Attribute types are compared exactly with GetType(), so a
                                // subclass of either attribute is ignored here.
                                if (attr.GetType() == typeof(CustomCommandAttribute))
                                {
                                    if (requestedCmdHelp.Length == 0 || ((CustomCommandAttribute)attr).Command.Name.ToUpper() == requestedCmdHelp.ToUpper())
                                    {
                                        resName += ((CustomCommandAttribute)attr).Command.Name;
                                        resDescription = ((CustomCommandAttribute)attr).Command.Description;
                                    }
                                    else
                                    {
                                        right = false;
                                        break;
                                    }
                                }
                                else if (attr.GetType() == typeof(ParameterAttribute))
                                {
                                    // A separator is added only after the first parameter, giving
                                    // for example "INTEGER Power, STRING Mode".
                                    if (resParamStr.Trim().Length != 0)
                                        resParamStr += ", ";
                                    resParamStr += ((ParameterAttribute)attr).Parameter.DataType;
                                    resParamStr = resParamStr + " " + ((ParameterAttribute)attr).Parameter.Name;

                                    resSchema = resSchema + "\n\tName            : " + ((ParameterAttribute)attr).Parameter.Name + "\n";
                                    resSchema = resSchema + "\tDescription     : " + ((ParameterAttribute)attr).Parameter.Description + "\n";
                                    resSchema = resSchema + "\tData Type       : " + ((ParameterAttribute)attr).Parameter.DataType + "\n";
                                    resSchema = resSchema + "\tPossible Vlaues : " + ((ParameterAttribute)attr).Parameter.PossibleValues + "\n";
                                }
                            }
                        if (right)
                        {
                            // Example output line: "Syntax      : SetPower(INTEGER Power)".
                            retStr += "Syntax      : " + resName + "(" + resParamStr + ")\n";
                            retStr += "Method Name : " + resName + "\n";
                            retStr += "Description : " + resDescription + "\n";
                            // A command with no ParameterAttribute shows "NA" instead of a
                            // parameter block.
                            retStr += "Parameters  : " + (resSchema == "" ? "NA\n\n" : "\n" + resSchema + "\n\n");
                        }
                        }
                }
            }
            // An empty result means no command matched, and the caller gets the fallback text
            // instead of "".
            if (retStr == "")
                retStr = "No help available";
            logger.Info("Help command : " + retStr);
            return retStr;
        }

        /// <summary>
        /// Maps the name of each CustomCommandAttribute on a public CommandConstants member to its
        /// description. Hashtable.Add throws ArgumentException when two commands share the same
        /// name with identical case. Names that differ only in case are kept as separate keys.
        /// </summary>
        public Hashtable GetCommandList()
        {
            logger.Info("GetCommandList called ");
            Hashtable retTable = new Hashtable();

            // Get the Type object.
            Type type = typeof(CommandConstants);
            // Iterate through all the members of the class.
            MemberInfo[] members = type.GetMembers();
            logger.Info("No of members : " + members.Length.ToString());
            foreach (MemberInfo memInfo in members)
            {
                logger.Info("Member name : " + memInfo.Name);
                // Get all Attributes applied to the member
                foreach (Attribute attr in Attribute.GetCustomAttributes(memInfo))
                {
                    if (attr.GetType() == typeof(CustomCommandAttribute))
                    {
                        retTable.Add(((CustomCommandAttribute)attr).Command.Name, ((CustomCommandAttribute)attr).Command.Description);
                    }
                }
            }
            logger.Info("Command list count : " + retTable.Count.ToString());
            return retTable;
        }
	}
}
