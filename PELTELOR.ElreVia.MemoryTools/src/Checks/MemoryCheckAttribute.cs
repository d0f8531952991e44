/*
 * Defines the memory_check attribute and validates the values written for it. A static constructor
 * pairs each enum member's name with its description in a name-keyed table. CheckValue first
 * rejects null or unknown names against that table. It then parses the name back to the enum and
 * checks it against the scope where the attribute appears. Both failure paths append the full list
 * of valid values with their descriptions to the error text.
 */
using PELTELOR.ElreVia.Utilities;
using Core = PELTELOR.ElreVia.Core;
using self = PELTELOR.ElreVia.MemoryTools;
using static PELTELOR.ElreVia.Core.LanguageModel.AttributeScope;
using System;
using System.Linq;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    class MemoryCheckAttribute : Core.LanguageModel.ICheckedAttribute
    {
        public const string NAME = "memory_check";
        /// <summary>
        /// Every enum member needs an entry here, since the static constructor looks up each one by
        /// index.
        /// </summary>
        private static readonly LDictionary<MemoryCheckAttributeValue, string> descriptions = new LDictionary<MemoryCheckAttributeValue, string>
        {
            { MemoryCheckAttributeValue.ignore, Strings.AttrMemCheckValueIgnoreDesc },
            { MemoryCheckAttributeValue.is_buffer, Strings.AttrMemCheckValueIsBufferDesc },
        };

        /// <summary>
        /// ignore may sit on fields or declaration variables; is_buffer only on fields.
        /// </summary>
        private static readonly LDictionary<MemoryCheckAttributeValue, Core.LanguageModel.AttributeScope> scopes = new LDictionary<MemoryCheckAttributeValue, Core.LanguageModel.AttributeScope>
        {
            { MemoryCheckAttributeValue.ignore, Core.LanguageModel.AttributeScope.Field | Core.LanguageModel.AttributeScope.DeclarationVariable  },
            { MemoryCheckAttributeValue.is_buffer, Core.LanguageModel.AttributeScope.Field },
        };

        /// <summary>
        /// Keyed by the enum member's name as it is written in source, so CheckValue can test user
        /// text directly.
        /// </summary>
        private static readonly LDictionary<string, string> validValuesAndDescriptions;

        static MemoryCheckAttribute()
        {
            validValuesAndDescriptions = new LDictionary<string, string>();

            string[] validValues = Enum.GetNames(typeof(MemoryCheckAttributeValue));
            for (int x = 0; x < validValues.Length; x++)
            {
                // The cast from loop index to enum assumes the members are numbered from zero
                // without gaps, matching the value order in which Enum.GetNames returns the names.
                validValuesAndDescriptions[validValues[x]] = descriptions[(MemoryCheckAttributeValue)x];
            }
        }

        public string Description
        {
            get
            {
                return Strings.AttrMemCheckDesc;
            }
        }

        public string Name
        {
            get
            {
                return NAME;
            }
        }

        public Version RequiredCompilerVersion
        {
            get
            {
                return null;
            }
        }

        public Core.LanguageModel.AttributeScope Scope
        {
            get
            {
                return Core.LanguageModel.AttributeScope.Field | Core.LanguageModel.AttributeScope.DeclarationVariable;
            }
        }

        /// <summary>
        /// Builds the heading line followed by one "'name': description" line per valid value.
        /// </summary>
        private string GetPossibleValueList()
        {
            LStringBuilder sb = new LStringBuilder();
            sb.AppendLine(Strings.AttrMemCheckValueList);

            int ctr = 0;
            foreach (var item in validValuesAndDescriptions)
            {
                sb.AppendFormat("'{0}': {1}", item.Key, item.Value);
                // Puts a line break between entries but not after the last one, so with two values
                // the text ends right after the is_buffer description.
                if (ctr != validValuesAndDescriptions.Count - 1)
                {
                    sb.AppendLine();
                }
                ctr++;
            };

            return sb.ToString();
        }

        /// <summary>
        /// Returns false with a filled error for an unknown value or a disallowed scope, otherwise
        /// true with error set to null.
        /// </summary>
        public bool CheckValue(string value, Core.LanguageModel.AttributeScope scope, Core.LanguageModel.ISignature signature, Core.LanguageModel.IVariable variable, out string error)
        {
            if (value == null || !validValuesAndDescriptions.ContainsKey(value))
            {
                LStringBuilder sb = new LStringBuilder();
                // A null value is shown as an empty string in the message.
                sb.AppendFormat(Strings.ErrAttrInvalidValue, value == null ? "" : value, Name);
                sb.Append(GetPossibleValueList());
                error = sb.ToString();
                return false;
            }

            MemoryCheckAttributeValue attrValue = (MemoryCheckAttributeValue)Enum.Parse(typeof(MemoryCheckAttributeValue), value);
            // A value whose allowed mask is the combined Field|DeclarationVariable passes in any
            // scope; any other mask must equal the given scope exactly. For example, ignore always
            // passes, while is_buffer passes on Field but fails on DeclarationVariable.
            if (scopes[attrValue] != (Core.LanguageModel.AttributeScope.Field | Core.LanguageModel.AttributeScope.DeclarationVariable) && scopes[attrValue] != scope)
            {
                LStringBuilder sb = new LStringBuilder();
                sb.AppendFormat(Strings.ErrAttrWrongScope, value, Name);
                sb.Append(GetPossibleValueList());
                error = sb.ToString();
                return false;
            }

            error = null;
            return true;
        }
    }
}
