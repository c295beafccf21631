/*
 * Defines two attributes that describe commands and their parameters as metadata for display in a
 * user interface. CustomCommandAttribute holds one CommandProperty with a name and a description.
 * ParameterAttribute holds one ParameterProperty with name, description, data type, possible
 * values, an optional flag with its condition, and minimum and maximum length. Each attribute's
 * constructor overloads build the inner property object, and the inner objects expose settable
 * properties.
 */
using System;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    /// <summary>
    /// AttributeTargets.All allows this on any element. AllowMultiple is left at its default of
    /// false, so an element can carry at most one.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class CustomCommandAttribute : Attribute
    {
        /// <summary>
        /// Gives the command an empty description.
        /// </summary>
        public CustomCommandAttribute(string methodName)
        {
            method = new CommandProperty(methodName, "");
        }

        public CustomCommandAttribute(string methodName, string description)
        {
            method = new CommandProperty(methodName, description);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this default object is always
        /// replaced by one of the two constructors.
        /// </summary>
        private CommandProperty method = new CommandProperty();
        public CommandProperty Command
        {
            get { return method; }
        }

        public class CommandProperty
        {
            /// <summary>
            /// When none are given, the default name is "Method name" and the description is empty.
            /// </summary>
            public CommandProperty()
            {
                name = "Method name";
                description = "";
            }

            public CommandProperty(string name)
            {
                this.name = name;
                this.description = "";
            }

            public CommandProperty(string name, string description)
            {
                this.name = name;
                this.description = description;
            }

            private string name = "";
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            private string description = "";
            public string Description
            {
                get { return description; }
                set { description = value; }
            }
        }
    }

    /// <summary>
    /// AllowMultiple = true lets one element carry several of these, one per parameter it
    /// describes.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string paramName, string description, string dataType, string values)
        {
            parameter = new ParameterProperty(paramName, description, dataType, values);
        }

        public ParameterAttribute(string paramName, string description, string dataType, string values, int minLength, int maxLength)
        {
            parameter = new ParameterProperty(paramName, description, dataType, values, minLength, maxLength);
        }

        /// <summary>
        /// This is the only overload that sets the optional flag and its condition. The other
        /// overloads leave the parameter required, with an empty condition.
        /// </summary>
        public ParameterAttribute(string paramName, string description, string dataType, bool optional, string optionalCondition, string values)
        {
            parameter = new ParameterProperty(paramName, description, dataType, optional, optionalCondition, values);
        }

        public ParameterAttribute(string paramName, string description, string dataType, string values, int minLength, int maxLength, Delegate a)
        {
            parameter = new ParameterProperty(paramName, description, dataType, values, minLength, maxLength);
        }
        
        /// <summary>
        /// As with Command, the constructor always replaces this default.
        /// </summary>
        private ParameterProperty parameter = new ParameterProperty();
        public ParameterProperty Parameter
        {
            get { return parameter; }
        }

        public class ParameterProperty
        {
            /// <summary>
            /// When none are given, the defaults are data type "string", description "No
            /// description", no possible values, not optional and both lengths 0.
            /// </summary>
            public ParameterProperty()
            {
                name = "Parameter name";
                dataType = "string";
                description = "No description";
                possibleValues = "";
                optional = false;
                optionalCondition = "";
                minLength = 0;
                maxLength = 0;
            }

            /// <summary>
            /// Sets both lengths to 0 and marks the parameter as not optional.
            /// </summary>
            public ParameterProperty(string name, string description, string dataType, string values)
            {
                this.name = name;
                this.description = description;
                this.dataType = dataType;
                this.possibleValues = values;
                this.optional = false;
                this.optionalCondition = "";
                this.minLength = 0;
                this.maxLength = 0;
            }

            /// <summary>
            /// Stores the given lengths as they are; the code does not check that minLength is at
            /// most maxLength.
            /// </summary>
            public ParameterProperty(string name, string description, string dataType, string values, int minLength, int maxLength)
            {
                this.name = name;
                this.description = description;
                this.dataType = dataType;
                this.possibleValues = values;
                this.optional = false;
                this.optionalCondition = "";
                this.minLength = minLength;
                this.maxLength = maxLength;
            }

            /// <summary>
            /// Sets both lengths to 0. Note that values comes last in this overload, after optional
            /// and optionalCondition.
            /// </summary>
            public ParameterProperty(string name, string description, string dataType, bool optional, string optionalCondition, string values)
            {
                this.name = name;
                this.description = description;
                this.dataType = dataType;
                this.possibleValues = values;
                this.optional = optional;
                this.optionalCondition = optionalCondition;
                this.minLength = 0;
                this.maxLength = 0;
            }

            private string name = "";
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            private string dataType = "";
            public string DataType
            {
                get { return dataType; }
                set { dataType = value; }
            }

            private string description = "";
            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            private string possibleValues;
            public string PossibleValues
            {
                get { return possibleValues; }
                set { possibleValues = value; }
            }

            private bool optional;
            public bool Optional
            {
                get { return optional; }
                set { optional = value; }
            }

            private string optionalCondition = "";
            public string OptionalCondition
            {
                get { return optionalCondition; }
                set { optionalCondition = value; }
            }

            private int minLength;
            public int MinLength
            {
                get { return minLength; }
                set { minLength = value; }
            }

            private int maxLength;
            public int MaxLength
            {
                get { return maxLength; }
                set { maxLength = value; }
            }
        }
    }
}
