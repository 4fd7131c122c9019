using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Enterprise.ProjetoWeb.Core;

namespace GalraRo.Core
{
    /// <summary>
    /// Reflection helpers over enum fields that read StringValueAttribute and DescriptionAttribute.
    /// Members are found by field name, so a value that is not a single named member (an undefined
    /// number or a flag combination) has no field to read.
    /// </summary>
    public static class EnumHelper
    {


        /// <summary>
        /// Obtém o valor definido pela tag <see cref="StringValueAttribute"/>
        /// </summary>
        /// <param name="enumerator"></param>
        /// <returns></returns>
        /// <example>
        /// GetCharValue(FiliadoAbonoTipo.CapacitacaoProfissional)
        /// </example>
        public static char GetCharValue(this Enum enumerator)
        {
            // ToString gives the member name, which is also the field name. An undefined value
            // gives no field here, and the next line throws NullReferenceException.
            var instanceType = enumerator.GetType();
            var memberInfo = instanceType.GetField(enumerator.ToString());
            var attributes = memberInfo.GetCustomAttributes(typeof(StringValueAttribute), false);

            // Takes the first char of the attribute Value, or of the member name when there is no
            // attribute. An empty Value makes the [0] index throw.
            if (attributes.Length > 0)
            {
                //Pega o primeiro atributo StringValue
                var desc = (StringValueAttribute)attributes[0];

                //Retorna o seu valor como array de caracteres
                return desc.Value.ToCharArray()[0];
            }
            else
            {
                //Se não achar o valor "StringValue", retorna
                //o valor "enum" original de um caracter

                return enumerator.ToString().ToCharArray()[0];
            }

        }

        /// <summary>
        /// Obtém o valor definido pela tag <see cref="StringValueAttribute"/>
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns>Dictionary<string,string> </returns>
        /// <example>
        /// typeof(FiliadoAbonoTipo).GetDataSource();
        /// </example>
        public static Dictionary<string, string> GetDataSource(this Type enumType)
        {
            // Builds a Value-to-Description map from every public field that carries a
            // StringValueAttribute. Fields without one, including the value__ backing field, are
            // left out.
            Dictionary<string, string> dic = new Dictionary<string, string>();

            var fields = enumType.GetFields();

            foreach (var field in fields)
            {
                var attr = AttributeHelper.GetAttribute<StringValueAttribute>(field);
                // When two fields share a Value, the first field wins. Without this check, Add
                // would throw ArgumentException on the duplicate.
                if (attr != null && !dic.ContainsKey(attr.Value))
                {
                    dic.Add(attr.Value, attr.Description);
                }
            }
            return dic;
        }

        /// <summary>
        ///     Obtém o valor do enum de acordo com o atributo <see cref="StringValueAttribute" />
        /// </summary>
        /// <param name="enumeratorType">enum a ser analisado</param>
        /// <param name="value">string do atributo a ser procurado</param>
        /// <returns>Enum</returns>
        /// <example>
        ///     Enum item = typeof(FiliadoAbonoTipo).
        ///     GetItemByValue("CapacitacaoProfissional");
        /// </example>
        public static object GetItemByValue(this Type enumeratorType, string value)
        {
            // Matches the attribute Value by ordinal, case-sensitive equality, not the field name.
            // It returns the boxed enum member or null. GetRawConstantValue yields the underlying
            // integer, and Enum.ToObject turns it back into the enum type.
            var fields = enumeratorType.GetFields();
            return fields.Select(f => new
                {
                    fieldInfo = f,
                    attr = AttributeHelper.GetAttribute<StringValueAttribute>(f)
                })
                .Where(t => t.attr != null && t.attr.Value == value)
                .Select(t => t.fieldInfo).Select(f => Enum.ToObject(f.FieldType, f.GetRawConstantValue())).FirstOrDefault();
        }

        /// <summary>
        ///     Obtém a descrição do item do enum
        /// </summary>
        /// <param name="enumType">enum a ser analisado</param>
        /// <param name="enumItem">item a ser pesquisado</param>
        /// <returns>string</returns>
        /// <example>
        ///     string valor = typeof(FiliadoAbonoTipo).
        ///     GetItemDescription("Desligado");
        /// </example>
        public static string GetItemDescription(this Type enumType, string enumItem)
        {
            // enumItem must be the exact field name. A field without StringValueAttribute gives
            // null.
            var attr = AttributeHelper.GetAttribute<StringValueAttribute>(enumType.GetField(enumItem));
            return attr == null ? null : attr.Description;
        }

        /// <summary>
        /// Obtém o valor do <see cref="StringValueAttribute"/> do item do Enum
        /// </summary>
        /// <param name="enumItem">Item do Enum</param>
        /// <returns>string</returns>
        /// <example>
        /// GetItemValue(FiliadoAbonoTipo.CapacitacaoProfissional);
        /// </example>
        public static string GetItemValue(object enumItem)
        {
            // Works on the runtime type of enumItem. A matching field has the same name as
            // enumItem.ToString().
            var type = enumItem.GetType();
            var value = enumItem.ToString();
            var fields = type.GetFields();

            // A type with no public fields has nothing to match.
            if (!fields.Any())
                return null;

            // value__ is skipped because its value is the raw number. For the static member
            // fields, GetValue ignores the instance argument. Aliases sharing a number all print
            // the same name, so the first alias field in order supplies the attribute.
            return fields.Where(f => f.Name != "value__")
                .Select(f => new
                {
                    field = f,
                    fieldValue = f.GetValue(enumItem)
                })
                .Where(t => t.fieldValue.ToString() == value)
                .Select(t => AttributeHelper.GetAttribute<StringValueAttribute>(t.field))
                .Select(attr =>
                {
                    // Null here means the member matched but has no StringValueAttribute. Null is
                    // also returned when no field matches.
                    if (attr == null)
                    {
                        return null;
                    }
                    else
                    {
                        return attr.Value;
                    }
                }).FirstOrDefault();
        }

        /// <summary>
        ///     Retorna a descrição do valor da enumeração / Valor à partir da Descrição.
        /// </summary>
        /// <param name="value">Valor a ser trabalho (exemplo: FiliadoAbonoTipo.AcaoSocial)</param>
        /// <returns>Descrição do valor da enumeração / Valor  (exemplo: AÇÃO SOCIAL)</returns>
        public static string GetEnumDescription(this Enum value)
        {
            // Returns the DescriptionAttribute text, or the member name when there is none. An
            // undefined value makes fi null, and the next call throws.
            var fi = value.GetType().GetField(value.ToString());

            var attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        ///     Retorna a descrição do valor da enumeração / Valor à partir da Descrição.
        /// </summary>
        /// <param name="value">Valor a ser trabalho (exemplo: FiliadoAbonoTipo.AcaoSocial)</param>
        /// <returns>Descrição do valor da enumeração / Valor  (exemplo: AÇÃO SOCIAL)</returns>
        public static string GetEnumValueStringValue(this Enum value)
        {
            // This Value-or-name result is the key that GetEnumFromStringValue,
            // GetDescriptionFromValueStringValue and GetIdFromValueStringValue compare against.
            // Changing the fallback changes what those lookups find.
            var fi = value.GetType().GetField(value.ToString());

            var attributes =
                (StringValueAttribute[])fi.GetCustomAttributes(typeof(StringValueAttribute), false);

            return attributes != null && attributes.Length > 0 ? attributes[0].Value : value.ToString();
        }

        /// <summary>
        ///     Retorna a descrição do valor da enumeração / Valor à partir da Descrição.
        /// </summary>
        /// <param name="value">Valor a ser trabalho (exemplo: FiliadoAbonoTipo.AcaoSocial)</param>
        /// <returns>Descrição do valor da enumeração / Valor  (exemplo: AÇÃO SOCIAL)</returns>
        public static string GetEnumDescriptionStringValue(this Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            var attributes =
                (StringValueAttribute[])fi.GetCustomAttributes(typeof(StringValueAttribute), false);

            return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        ///     Recebe o ENUM e retorna a caracterização "Description" do mesmo
        /// </summary>
        /// <param name="value">ENUM</param>
        /// <returns></returns>
        public static string GetDescricaoItem(this Enum value)
        {
            // Priority: DescriptionAttribute, then StringValue Description when it is not empty,
            // then StringValue Value, then the name. Example: a member with only
            // [StringValue("A")] and an empty Description gives "A". A null or undefined value
            // returns null instead of throwing.
            string stringValue = null;
            if (value != null)
            {
                var valueString = value.ToString();
                var fieldInfo = value.GetType().GetField(valueString);

                if (fieldInfo != null)
                {
                    var descricao =
                        (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    var valor = (StringValueAttribute[])fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false);

                    stringValue = descricao != null && descricao.Length > 0
                        ? descricao[0].Description
                        : (valor != null && valor.Length > 0 ? string.IsNullOrEmpty(valor[0].Description) ? valor[0].Value : valor[0].Description : value.ToString());
                }
            }

            return stringValue;
        }



        /// <summary>
        /// Blank input gives null. A member without StringValueAttribute matches its own name. When
        /// several members match, the first one in GetValues order, by underlying value, wins.
        /// </summary>
        public static T? GetEnumFromStringValue<T>(this string value) where T : struct, Enum
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                var itemValue = GetEnumValueStringValue(item);
                if (itemValue == value)
                {
                    return item;
                }
            }

            return null;
        }



        /// <summary>
        /// Enum.IsDefined throws ArgumentException unless T's underlying type is int. Undefined
        /// numbers, flag combinations included, give null.
        /// </summary>
        public static T? GetEnumFromID<T>(this int id) where T : struct, Enum
        {
            if (Enum.IsDefined(typeof(T), id))
            {
                return (T)Enum.ToObject(typeof(T), id);
            }

            return null;
        }

        public static T? GetEnumFromID<T>(this int? id) where T : struct, Enum
        {
            // A null id stays null.
            return id.HasValue ? GetEnumFromID<T>(id.Value) : null;
        }

        public static string GetDescriptionFromValueStringValue<T>(string value) where T : Enum
        {
            // Blank or unmatched input gives "" here, while GetIdFromValueStringValue gives null.
            if (string.IsNullOrWhiteSpace(value)) return "";
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                string itemValue = GetEnumValueStringValue(item);
                if (itemValue == value)
                {
                    return GetDescricaoItem(item);
                }
            }

            return "";
        }
        public static int? GetIdFromValueStringValue<T>(string value) where T : Enum
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                string itemValue = GetEnumValueStringValue(item);
                if (itemValue == value)
                {
                    // Convert.ToInt32 throws OverflowException for uint or long members outside
                    // the int range.
                    return Convert.ToInt32(item);
                }
            }

            return null;
        }

        public static List<EnumOption> GetList<T>() where T : Enum
        {
            // At runtime GetValues returns a T[], so the cast to IEnumerable<T> succeeds. Each
            // entry carries Id, name, GetDescricaoItem text and the Value-or-name string.
            return ((IEnumerable<T>)Enum.GetValues(typeof(T)))
                .Select(e => new EnumOption
                {
                    Id = Convert.ToInt32(e),
                    Name = e.ToString(),
                    Description = GetDescricaoItem(e),
                    Value = GetEnumValueStringValue(e)
                }).ToList();
        }

        /// <summary>
        /// Lista os itens de um ENUM e em seguida os retorna como um IList onde propriedade Text = Value.GetDescriptionEnum()
        /// quando para exibição na tela e Value = Value.GetStringValue() quando para submeter no postback
        /// </summary>
        /// <param name="enumType">Objeto Type do ENUM a ser analisado.</param>
        /// <param name="insertEmptyRow">Inserir uma opção vazia com valor "".</param>
        /// <param name="valorIgnorar">StringValue a ser ignorado no caso de uma lista onde se deseja excluir alguns itens que não queremos no dropdown.</param>
        /// <returns>Lista com Texto e Valor a ser inserida em um EditorFor.</returns>
        /// <example>
        /// typeof(FiliadoAbonoTipo).GetList(true)
        /// </example>
        public static IList GetList(this Type enumType, bool insertEmptyRow = false, string valorIgnorar = "")
        {
            // Items are anonymous objects, so callers bind to the Text and Value properties by
            // name. The optional empty row always comes first.
            List<object> lista = new List<object>();

            var fields = enumType.GetFields();

            if (insertEmptyRow)
            {
                lista.Add(new
                {
                    Text = string.Empty,
                    Value = string.Empty
                });
            }

            // Members without StringValueAttribute are omitted, so the list can be shorter than
            // the enum.
            foreach (var attr in fields.Select(AttributeHelper.GetAttribute<StringValueAttribute>).Where(attr => attr != null))
            {
                // Only one Value can be excluded. An empty valorIgnorar keeps every item. The
                // non-short-circuit | evaluates both sides, but neither has side effects.
                if (valorIgnorar == string.Empty | valorIgnorar != attr.Value)
                {
                    lista.Add(new
                    {
                        Text = attr.Description,
                        Value = attr.Value
                    });
                }
            }

            return lista;
        }

    }
}
