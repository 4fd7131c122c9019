/*
 * Loads report records through a checked pipeline and serializes them to JSON or XML for a report
 * engine. Carregar checks menu permission, then runs the subclass validations, filter setup,
 * parameter setup and _Carregar in that order, and always calls _ExecutarAoFinal in a finally
 * block to drop temporary tables. Records live in properties marked EhSeries; each is a series
 * addressed by a sequence number kept in SeqIndex. Adicionar appends one value to every series and
 * rebuilds Index, and ToJson reads the series row by row in SeqIndex order. Properties marked
 * Parametro feed the "parametros" section and ObterParametros, and SubDataset properties become
 * the "subdatasets" section; ToXml converts the ToJson output.
 */
using System.Xml;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Enterprise.Utils;
using Enterprise.DB;
using GalraRo.Core;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Classe base para todos os datasets, definindo sua estrutura, serialização e lógica.
    /// </summary>
    /// <typeparam name="T">O tipo do dataset (refere-se a cada dataset herdando do generic -> ex: public class EspelhoPonto : Dataset<EspelhoPonto>)</typeparam>
    public abstract class Dataset<T> : Dataset where T : Dataset<T>
    {
        #region Enums
        /// <summary>
        /// Drives Count: Interna counts the rows in SeqIndex, and any other value counts the items
        /// enumerated from _dados.
        /// </summary>
        public enum TipoSerializacao
        {
            Interna,    // O próprio dataset executa
            Externa     // Serialização é montada fora do dataset (ex: em uma procedure na DAO)
        }

        /// <summary>
        /// Chooses which serializer Serializar calls; both the field initializer and the main
        /// constructor set Xml, so a subclass must set Json explicitly to get JSON.
        /// </summary>
        public enum FormatoSerializacao
        {
            Json,  // Padrão
            Xml
        }
        #endregion

        #region Atributos Protegidos
        // Acesso ao contexto do banco
        protected EnterpriseDBContext dbContext;

        // Armazenamento genérico de dados do dataset
        //      ToJson: Caso preenchido, os objetos serão anexados em "dados", "dados2", "dados3"... respectivamente na ordem dos atributos
        //      ToXml: De acordo com ToJson
        protected object? _dados;
        /// <summary>
        /// Unlike _dados, which falls back to the series rows, these extra slots are written to
        /// JSON as "dados2" to "dados7" only when they are non-null; null slots add no key at all.
        /// </summary>
        protected object? _dados2;
        protected object? _dados3;
        protected object? _dados4;
        protected object? _dados5;
        protected object? _dados6;
        protected object? _dados7;

        // Indica se a serialização acontecerá dentro ou fora do Dataset
        public TipoSerializacao FonteDeDados = TipoSerializacao.Interna;
        #endregion

        #region Métodos Abstratos
        /// <summary>
        /// Returning false makes Carregar return a failure carrying erroSistema before filters or
        /// parameters are initialized and before _Carregar runs.
        /// </summary>
        protected abstract bool _ExecutarValidacoes(out ErroSistema erroSistema);
        /// <summary>
        /// Called by Carregar only after permission and validation pass, and always before
        /// _InicializaParametros.
        /// </summary>
        protected abstract void _InicializaFiltros();
        /// <summary>
        /// Runs after _InicializaFiltros, so it can read filter state already prepared.
        /// </summary>
        protected abstract void _InicializaParametros();
        /// <summary>
        /// Its result is returned unchanged by Carregar; calling it directly skips the permission
        /// check, the validations, exception wrapping and the temporary-table cleanup.
        /// </summary>
        public abstract ResultadoOperacao<T> _Carregar();
        #endregion

        #region Métodos Protegidos
        // Serializadador
        protected FormatoSerializacao SerializarFormato = FormatoSerializacao.Xml;
        /// <summary>
        /// When null or whitespace, VerificarPermissaoAcessoRelatorio grants access without
        /// querying the database.
        /// </summary>
        protected string CodigoMenuAcesso { get; set; } = null;
        /// <summary>
        /// A value of 7 or less also makes the permission check grant access without any query.
        /// </summary>
        protected int OidDominioMenu = 41509;
        #endregion

        #region Propriedades Públicas
        /// <summary>
        /// Setting a value here makes ToJson serialize this object with Newtonsoft as "dados"
        /// instead of the series rows, and makes Count enumerate it when FonteDeDados is not
        /// Interna.
        /// </summary>
        public object Dados
        {
            get { return _dados; }
            set { _dados = value; }
        }

        public object Dados2
        {
            get { return _dados2; }
            set { _dados2 = value; }
        }

        public object Dados3
        {
            get { return _dados3; }
            set { _dados3 = value; }
        }

        public object Dados4
        {
            get { return _dados4; }
            set { _dados4 = value; }
        }

        public object Dados5
        {
            get { return _dados5; }
            set { _dados5 = value; }
        }

        public object Dados6
        {
            get { return _dados6; }
            set { _dados6 = value; }
        }

        public object Dados7
        {
            get { return _dados7; }
            set { _dados7 = value; }
        }

        /// <summary>
        /// Source of the Param* header properties; when it is null they fall back to empty strings
        /// or 0. The permission check reads OidUsuario from it directly once a menu row is found.
        /// </summary>
        public ParametrosImutaveis ParametrosImutaveis { get; set; } = null;
        public object Filtros { get; set; } = null;
        /// <summary>
        /// Holds one object[] per entry of SeqIndex: the values of the index columns for that row
        /// from SetIndex(string), or just the sequence number from SetIndex(bool). The whole list
        /// is handed to each series' SetIndex.
        /// </summary>
        public List<object[]> Index { get; set; } = null;
        /// <summary>
        /// Row sequence numbers 0, 1, 2 and so on, appended by Adicionar; its count is the row
        /// count in Interna mode and its order is the row order in ToJson. It stays null when the
        /// parameterless constructor is used.
        /// </summary>
        public List<int> SeqIndex { get; set; }
        /// <summary>
        /// Column names passed to SetIndex(string), split on commas without trimming.
        /// </summary>
        public List<string> ColunasNoIndice { get; set; } = null;
        #endregion

        #region Propriedades Parâmetros
        // Definidos no Gerenciador Report Manager, serão automaticamente preenchidos
        // na instância como variável do report, através do nome do parâmetro definido
        // na instância do relatório, para que possam ser chamados no código do relatório.
        #region Cabeçalho
        [Parametro]
        public string ParamNomeCliente => this.ParametrosImutaveis?.NomeCliente ?? "";

        /// <summary>
        /// Properties with the Parametro attribute are found by reflection in ToJson and
        /// ObterParametros; the fallback to "" keeps these values non-null when ParametrosImutaveis
        /// is missing.
        /// </summary>
        [Parametro]
        public string ParamNomeUsuario => this.ParametrosImutaveis?.NomeUsuario ?? "";

        [Parametro]
        public string ParamFilial => this.ParametrosImutaveis?.NomeFilial ?? "";

        [Parametro]
        public string ParamNomeSistema => this.ParametrosImutaveis?.NomeSistema ?? "";

        [Parametro]
        public string ParamVersaoSistema => this.ParametrosImutaveis?.VersaoSistema ?? "";

        /// <summary>
        /// Uses the header logo from LogoMarcaMU when the parameters carry no logo of their own.
        /// </summary>
        [Parametro]
        public string ParamLogoMarcaCliente => this.ParametrosImutaveis?.LogoMarcaCliente 
            ?? LogoMarcaMU.ObterLogoMarcaCabecalho();
        #endregion

        #region Referente ao usuário atual
        /// <summary>
        /// These carry no Parametro attribute, so they appear in neither the serialized
        /// "parametros" nor ObterParametros.
        /// </summary>
        public int ParamOidUsuario => this.ParametrosImutaveis?.OidUsuario ?? 0;
        public int ParamOidFilial => this.ParametrosImutaveis?.OidFilial ?? 0;
        public int ParamOidEmpresa => this.ParametrosImutaveis?.OidEmpresa ?? 0;
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Stores the context, filters and fixed parameters, starts an empty SeqIndex and forces
        /// XML output; the index argument is not read in this body.
        /// </summary>
        public Dataset(EnterpriseDBContext dBContext, object filtros, ParametrosImutaveis parametrosImutaveis, string? index = null)
        {
            SeqIndex = new List<int>();
            dbContext = dBContext;
            this.ParametrosImutaveis = parametrosImutaveis;
            Filtros = filtros;
            SerializarFormato = FormatoSerializacao.Xml;
        }

        /// <summary>
        /// Leaves every field at its default, so SeqIndex, dbContext, Filtros and
        /// ParametrosImutaveis must be assigned before loading or adding rows.
        /// </summary>
        public Dataset()
        {
        }
        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Realiza a validação e carrega os dados necessários para o dataset e retorna ResultadoOperacao
        /// </summary>
        public virtual ResultadoOperacao<T> Carregar()
        {
            // Any exception from the checks or the loading steps is turned into a failure result
            // by ObterResultadoOperacaoParaExcecao instead of propagating.
            try
            {
                // Access refusal is reported as a failure result with a fixed error code and
                // message, before any validation runs.
                if (!this.VerificarPermissaoAcessoRelatorio())
                {
                    return ResultadoOperacao<T>.Falha(new ErroSistema
                    {
                        CodigoErro = "E0009",
                        Mensagem = "Usuário sem permissão para acessar esta opção."
                    });
                }

                if (!_ExecutarValidacoes(out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<T>.Falha(erroSistema);
                }

                // Filters are prepared before parameters, and both only after validation has
                // passed.
                this._InicializaFiltros();
                this._InicializaParametros();

                return _Carregar();
            }
            catch (Exception erro)
            {
                return ObterResultadoOperacaoParaExcecao<T>.Obter(erro);
            }
            finally
            {
                // Runs on success, on every early return and after exceptions, so the temporary
                // tables and filter tables are dropped on every path.
                _ExecutarAoFinal();
            }
        }

        /// <summary>
        /// Grants access unless a permission row exists and says otherwise: no menu code, a domain
        /// of 7 or less, an unregistered menu or a missing permission row all return true. Only an
        /// existing first entry with Permite false denies access.
        /// </summary>
        protected bool VerificarPermissaoAcessoRelatorio()
        {
            if (string.IsNullOrWhiteSpace(this.CodigoMenuAcesso) || this.OidDominioMenu <= 7)
                return true;

            // Checks that the menu code is registered for the domain with an OID below 100000;
            // when no row matches, the menu is treated as uncontrolled and access is allowed.
            var possuiPermissoesNoMenu = ExecutarSQL.VerificarExisteRegistro(
              "SELECT 1 FROM LISTADEOBJETOS_R WHERE RDOMINIO = @OidDominio AND CODIGO = @Codigo AND OID < 100000",
              this.dbContext,
              new List<ParametroSQL> {
                  new() { Nome = "@OidDominio", Valor = this.OidDominioMenu },
                  new() { Nome = "@Codigo", Valor = this.CodigoMenuAcesso }
              }
            );

            if (!possuiPermissoesNoMenu)
                return true;

            var inputPermissoesMenu = new UseCases.Seguranca.ObterPermissoesMenusInput
            {
                OidDominio = this.OidDominioMenu,
                OidUsuario = this.ParametrosImutaveis.OidUsuario,
                CodigoMenu = this.CodigoMenuAcesso,
            };

            // RBang unwraps the use-case result, and only the first permission entry returned is
            // considered.
            var permissoesMenu = new UseCases.Seguranca.ObterPermissoesMenus()
                                    .Executar(inputPermissoesMenu, this.dbContext)
                                    .RBang()
                                    .FirstOrDefault();

            // A missing permission entry counts as allowed.
            return permissoesMenu == null || permissoesMenu.Permite;
        }

        /// <summary>
        /// Define o índice para o objeto.
        /// </summary>
        /// <param name="colunasIndex">Nomes das colunas que servirão de referência para o índice.</param>
        /// <param name="sobrescrever">Indica se a alteração deve ser feita na instância atual ou retornar nova instância.</param>
        /// <returns>Retorna a instância com o índice atualizado.</returns>
        public T SetIndex(string colunasIndex, bool sobrescrever = false)
        {
            // With sobrescrever false the index is built on a Clone, whose series are cloned, so
            // the caller's instance and its series keep their old index.
            T target = sobrescrever ? (T)this : (T)this.Clone();
            target.Index = new List<object[]>();

            // Converte a string de colunas para lista e obtém propriedades com EhSeriesAttribute
            target.ColunasNoIndice = colunasIndex.Split(',').ToList();
            List<string> propriedadesSeries = Utils.GetPropertiesWithAttribute<EhSeriesAttribute>(target)
                                                     .Select(p => p.Name)
                                                     .ToList();

            // Monta a lista de índices
            foreach (int seqIndex in target.SeqIndex)
            {
                // For each row reads every index column's value at that sequence number. For
                // example, columns "Data,Codigo" and SeqIndex [0, 1] give Index [[Data at 0,
                // Codigo at 0], [Data at 1, Codigo at 1]].
                object?[] values = colunasIndex.Split(',').Select(coluna =>
                {
                    object? serie = Utils.GetPropertyValue(target, coluna);
                    object? value = Utils.CallMethodByName(serie, "GetBySeqIndex", seqIndex);
                    return value;
                }).ToArray();

                target.Index.Add(values);
            }

            // Aplica SetIndex abaixo na árvore de dados (se for uma lista, aplica nos itens da lista)
            foreach (string propriedade in propriedadesSeries)
            {
                // Each series receives the complete Index and the value returned by its SetIndex
                // replaces the property, which is how the index reaches the nested data.
                object? serie = Utils.GetPropertyValue(target, propriedade);
                Utils.SetPropertyValue(target, propriedade, Utils.CallMethodByName(serie, "SetIndex", target.Index));
            }

            return target;
        }

        /// <summary>
        /// Define o índice para o objeto. Preenche com o seqIndex completo.
        /// </summary>
        /// <param name="sobrescrever">Indica se a alteração deve ser feita na instância atual ou retornar nova instância.</param>
        /// <returns>Retorna a instância com o índice atualizado.</returns>
        public T SetIndex(bool sobrescrever = false)
        {
            // Same flow as the column-based overload, but each index entry holds only the row's
            // sequence number.
            T target = sobrescrever ? (T)this : (T)this.Clone();
            target.Index = new List<object[]>();

            // Obtém propriedades com EhSeriesAttribute
            List<string> propriedadesSeries = Utils.GetPropertiesWithAttribute<EhSeriesAttribute>(target)
                                                     .Select(p => p.Name)
                                                     .ToList();

            // Monta a lista de índices
            foreach (int seqIndex in target.SeqIndex)
            {
                // For example, SeqIndex [0, 1, 2] gives Index [[0], [1], [2]].
                target.Index.Add(new object[] { seqIndex });
            }

            // Aplica SetIndex abaixo na árvore de dados (se for uma lista, aplica nos itens da lista)
            foreach (string propriedade in propriedadesSeries)
            {
                object? serie = Utils.GetPropertyValue(target, propriedade);
                Utils.SetPropertyValue(target, propriedade, Utils.CallMethodByName(serie, "SetIndex", target.Index));
            }

            return target;
        }


        /// <summary>
        /// Serializa dataset para JSON
        /// </summary>
        public override string ToJson()
        {
            // Prefixes only backslashes and double quotes with a backslash, so they remain valid
            // inside the quoted JSON strings built below.
            string _escapeCaracteresEspeciais(string? texto)
            {
                return Regex.Replace(texto, @"[\\\""]", match => @"\" + match.Value);
            }

            string _serializaItem(object? valor)
            {
                var cultura = CultureInfo.InvariantCulture;

                // Builds JSON text by hand for one value: strings quoted and escaped, DateTime in
                // the sortable "s" format, booleans lower-case, and double, float and decimal with
                // five invariant decimals, so 1.5 becomes 1.50000. Byte arrays become quoted
                // Base64, and unmatched types are inserted as their ToString output without
                // quotes.
                return valor switch
                {
                    string s => "\"" + _escapeCaracteresEspeciais(s) + "\"",
                    DateTime d => $"\"{d:s}\"",
                    bool b => b.ToString().ToLower(),
                    int i => i.ToString(cultura),
                    double dbl => dbl.ToString("0.00000", cultura),
                    float f => f.ToString("0.00000", cultura),
                    decimal m => m.ToString("0.00000", cultura),
                    byte[] bArray => "\"" + Convert.ToBase64String(bArray) + "\"",
                    string[] sArray => "[" + string.Join(",", sArray.Select(s => "\"" + s + "\"")) + "]",
                    null => "null",
                    _ => valor.ToString()
                };
            }

            string _serializaPropriedades(List<string> propriedades, object? objeto)
            {
                // Emits one "name": value pair per property, with k adding a comma after every
                // pair except the last; an empty list yields "{}".
                string json = "{";
                int k = 1;
                foreach (string prop in propriedades)
                {
                    object? valor = Utils.GetPropertyValue(objeto, prop);

                    string valorJson = _serializaItem(valor);

                    json += $"\"{prop}\": {valorJson}{(k < propriedades.Count ? "," : "")}";
                    k++;
                }
                json += "}";
                return json;
            }

            string _serializaParametros()
            {
                // Obtemos as propriedades com o ParametroAttribute a partir da instância atual do Dataset.
                List<string> propriedadesComParametros = Utils.GetPropertiesWithAttribute<ParametroAttribute>(this)
                                                         .Select(p => p.Name)
                                                         .ToList();
                return _serializaPropriedades(propriedadesComParametros, this);
            }

            // Produces an array with one object per SeqIndex row and one key per EhSeries
            // property, valued by that series' GetBySeqIndex. For example, rows [0, 1] and series
            // Nome and Valor give [{"Nome": ..., "Valor": ...}, {"Nome": ..., "Valor": ...}].
            string _serializaDados()
            {
                // Serializa os dados que constam na árvore atual do Dataset, com os índices aplicados
                List<string> propriedadesComSeriesValor = Utils.GetPropertiesWithAttribute<EhSeriesAttribute>(this)
                                                         .Select(p => p.Name)
                                                         .ToList();

                string json = "[";

                int gg = 1;
                foreach (int seqIndex in SeqIndex)
                {
                    json += "{";
                    int h = 1;
                    foreach (string prop in propriedadesComSeriesValor)
                    {
                        object? serie = Utils.GetPropertyValue(this, prop);
                        object? valor = Utils.CallMethodByName(serie, "GetBySeqIndex", seqIndex);
                        string valorJson = _serializaItem(valor);

                        json += $"\"{prop}\": {valorJson}{(h < propriedadesComSeriesValor.Count ? "," : "")}";
                        h++;
                    }
                    json += "}" + (gg < SeqIndex.Count ? "," : "");
                    gg++;
                }

                json += "]";

                // Parsing the hand-built text and serializing it again yields indented output, and
                // any malformed piece throws here instead of reaching the final document.
                object dadosObjeto = JsonConvert.DeserializeObject(json);
                return JsonConvert.SerializeObject(dadosObjeto, Newtonsoft.Json.Formatting.Indented);
            }

            // Each SubDataset property becomes a key "_01", "_02" and so on in the order the
            // utility returns them, holding "nome" (the attribute's name, or the property name
            // when that is null) and "dados" (one object per item).
            string _serializaSubDatasets()
            {
                // Pega as propriedades com o SubDatasetAttribute
                List<KeyValuePair<PropertyInfo, string>> propriedadesComSubDatasets = Utils.GetPropertiesWithAttributeNames<SubDatasetAttribute>(this).ToList();
                string json = "{";
                for (int i = 0; i < propriedadesComSubDatasets.Count; i++)
                {
                    KeyValuePair<PropertyInfo, string> propriedadeComAtributo = propriedadesComSubDatasets[i];
                    int seqSubData = i + 1;
                    // Numbers are zero-padded to two digits: i = 0 gives "_01" and i = 9 gives
                    // "_10".
                    string prefixo = $"\"_{seqSubData:D2}\"";

                    // Agora iteramos sobre os itens da coleção
                    var subDataset = Utils.GetPropertyValue(this, propriedadeComAtributo.Key.Name.ToString()) as System.Collections.IList;
                    int j = 1;

                    json += $"{prefixo}: " + "{\"nome\": \"" + (propriedadeComAtributo.Value ?? propriedadeComAtributo.Key.Name) + "\", \"dados\": [";

                    if (subDataset != null)
                    {
                        foreach (var item in subDataset)
                        {
                            // Keys come from each item's own runtime public properties, so items
                            // of different types in one list can produce different keys.
                            var propriedades = item.GetType()
                                                .GetProperties()
                                                .Select(p => p.Name)
                                                .ToList();

                            json += _serializaPropriedades(propriedades, item);

                            json += (j < subDataset.Count ? "," : "");
                            j++;
                        }
                    }
                    json += "]}" + (i < propriedadesComSubDatasets.Count - 1 ? "," : "");
                }
                json += "}";
                return json;
            }

            // A non-null _dados replaces the series rows entirely; the series are only serialized
            // when _dados is null.
            string dadosSerializados = _dados != null ? JsonConvert.SerializeObject(_dados) : _serializaDados();
            string dadosSerializados2 = _dados2 != null ? JsonConvert.SerializeObject(_dados2) : null;
            string dadosSerializados3 = _dados3 != null ? JsonConvert.SerializeObject(_dados3) : null;
            string dadosSerializados4 = _dados4 != null ? JsonConvert.SerializeObject(_dados4) : null;
            string dadosSerializados5 = _dados5 != null ? JsonConvert.SerializeObject(_dados5) : null;
            string dadosSerializados6 = _dados6 != null ? JsonConvert.SerializeObject(_dados6) : null;
            string dadosSerializados7 = _dados7 != null ? JsonConvert.SerializeObject(_dados7) : null;

            string subDataSerializados = _serializaSubDatasets();

            string parametrosSerializados = _serializaParametros();


            // 2. Montagem final do JSON
            string json_final = $@"{{
            ""parametros"": {parametrosSerializados},
            ""dados"": {dadosSerializados}";

            if (dadosSerializados2 != null)
            {
                json_final += @",
            ""dados2"": " + dadosSerializados2;
            }

            if (dadosSerializados3 != null)
            {
                json_final += @",
            ""dados3"": " + dadosSerializados3;
            }

            if (dadosSerializados4 != null)
            {
                json_final += @",
            ""dados4"": " + dadosSerializados4;
            }

            if (dadosSerializados5 != null)
            {
                json_final += @",
            ""dados5"": " + dadosSerializados5;
            }

            if (dadosSerializados6 != null)
            {
                json_final += @",
            ""dados6"": " + dadosSerializados6;
            }

            if (dadosSerializados7 != null)
            {
                json_final += @",
            ""dados7"": " + dadosSerializados7;
            }

            // "subdatasets" is always written, as "{}" when no property carries the attribute.
            json_final += $@",
            ""subdatasets"": {subDataSerializados}
        }}";


            return json_final;
        }


        /// <summary>
        /// Serializa dataset para XML
        /// </summary>
        public override string ToXml()
        {
            // Replaces null property values inside objects with empty strings, recursing through
            // nested objects and arrays; a null that sits directly in an array is left as it is.
            static void _SanitizarJsonParaXml(JToken token)
            {
                if (token.Type == JTokenType.Object)
                {
                    foreach (var prop in token.Children<JProperty>())
                    {
                        if (prop.Value.Type == JTokenType.Null)
                        {
                            prop.Value = string.Empty;
                        }
                        else
                        {
                            _SanitizarJsonParaXml(prop.Value);
                        }
                    }
                }
                else if (token.Type == JTokenType.Array)
                {
                    foreach (var item in token.Children())
                    {
                        _SanitizarJsonParaXml(item);
                    }
                }
            }

            // Keeps only tab, line feed, carriage return and the character ranges permitted in XML
            // 1.0 text, logs a warning with the before and after text whenever something was
            // removed, and recurses through every non-string token.
            static void _RemoverCaracteresInvalidosXml(JToken token)
            {
                var log = new Logging.Log("RemoverCaracteresInvalidosXml");

                if (token.Type == JTokenType.String)
                {
                    var textoOriginal = token.Value<string>();
                    var textoSeguro = new string(textoOriginal.Where(ch =>
                        ch == '\t' || ch == '\n' || ch == '\r' ||
                        (ch >= 0x20 && ch <= 0xD7FF) ||
                        (ch >= 0xE000 && ch <= 0xFFFD) ||
                        (ch >= 0x10000 && ch <= 0x10FFFF)
                    ).ToArray());

                    if (textoOriginal != textoSeguro)
                        log.Warn($"[Sanitizacao XML] Valor ajustado: \"{textoOriginal}\" -> \"{textoSeguro}\"");

                    ((JValue)token).Value = textoSeguro; // força substituição na string, mantendo estrutura
                }
                else
                {
                    foreach (var child in token.Children())
                    {
                        _RemoverCaracteresInvalidosXml(child);
                    }
                }
            }

            // Reuses the JSON output: parse it, turn nulls into empty strings, strip characters
            // XML cannot hold, then convert it to an XML document.
            return ToJson()
            .Pipe(json =>
            {
                JObject jObject = JsonConvert.DeserializeObject<JObject>(json);
                _SanitizarJsonParaXml(jObject);
                _RemoverCaracteresInvalidosXml(jObject);

                // Newtonsoft maps each JSON property to an element under <root> and repeats the
                // element name for each array item, so keys such as "dados" and "_01" become
                // element names.
                XmlDocument xmlDoc = JsonConvert.DeserializeXmlNode(jObject.ToString(Newtonsoft.Json.Formatting.None), "root");
                return xmlDoc.OuterXml;
            });
        }


        /// <summary>
        /// Serializa dados do dataset de acordo com o formato informado
        /// </summary>
        public string Serializar()
        {
            // Dispatches on SerializarFormato; any value outside the two enum members throws
            // NotImplementedException.
            return SerializarFormato switch
            {
                FormatoSerializacao.Json => ToJson(),
                FormatoSerializacao.Xml => ToXml(),
                _ => throw new NotImplementedException()
            };
        }


        /// <summary>
        /// Obtém o dicionário de parâmetros com os parâmetros marcados com atributo ParametroAttribute.
        /// </summary>
        public override Dictionary<string, string> ObterParametros()
        {
            // Builds a dictionary keyed by property name from the Parametro properties the utility
            // returns with values; DateTime values use the "s" format and every other value uses
            // ToString, and each field is logged at debug level.
            return Utils.GetPropertiesWithAttributeAndValue<ParametroAttribute>(this)
                        .Select(p => p.Name)
                        .ToList()
                        .Pipe(parametros =>
                        {
                            return parametros.Aggregate(new Dictionary<string, string>(), (acc, campo) =>
                            {
                                object? valor = Utils.GetPropertyValue(this, campo);
                                Logging.Log log = new Logging.Log("ObterParametros");
                                log.Debug($"campo: {campo}, valor: {valor}");
                                string parametroStr = valor is DateTime dt ? dt.ToString("s") : valor.ToString();
                                acc.Add(campo, parametroStr);
                                return acc;
                            });
                        });
        }

        /// <summary>
        /// Realiza clone de instância do datastore.
        /// </summary>
        public T Clone()
        {
            // MemberwiseClone copies references, so each EhSeries property is then replaced with
            // its own Clone to separate series data. Filtros, _dados, Index and the SeqIndex list
            // stay shared with the original.
            T clone = (T)this.MemberwiseClone();

            List<string> propriedadesSeries = Utils.GetPropertiesWithAttribute<EhSeriesAttribute>(this)
                                                    .Select(p => p.Name)
                                                    .ToList();

            foreach (string propriedadeSerie in propriedadesSeries)
            {
                object? serie = Utils.GetPropertyValue(this, propriedadeSerie);
                Utils.SetPropertyValue(clone, propriedadeSerie, Utils.CallMethodByName(serie, "Clone", null));
            }

            return clone;
        }

        /// <summary>
        /// Adiciona registros para os campos definidos no dataset.
        /// </summary>
        /// <param name="valores">Dicionário com os campos e valores a serem adicionados.</param>
        protected void Adicionar(Dictionary<string, object> valores)
        {
            // Adds one row: every EhSeries property receives the value under its name at position
            // SeqIndex.Count. Strings are trimmed, extra keys are ignored, and a missing key
            // throws KeyNotFoundException. With 2 existing rows, values go in at sequence 2 and
            // SeqIndex becomes [0, 1, 2].
            List<string> propriedadesSeries = Utils.GetPropertiesWithAttribute<EhSeriesAttribute>(this)
                                                    .Select(p => p.Name)
                                                    .ToList();

            foreach (string propriedadeSerie in propriedadesSeries)
            {
                object? serie = Utils.GetPropertyValue(this, propriedadeSerie);
                var valor = valores[propriedadeSerie] is string ? (valores[propriedadeSerie] as string).Trim() : valores[propriedadeSerie];
                Utils.CallMethodByName(serie, "Add", SeqIndex.Count, valor);
            }

            SeqIndex.Add(SeqIndex.Count);
            // Rebuilds Index in place as one [sequence] entry per row, so the series always carry
            // an index that includes the new row.
            SetIndex(true);
        }

        /// <summary>
        /// Verifica se o filtro foi definido e atende o padrão com o método 'FiltroPreenchido'.
        /// </summary>
        /// <param name="filtro">Filtro a ser testado</param>
        public bool FiltroDefinido(object filtro)
        {
            // A null filter counts as undefined; otherwise the filter type must declare a public
            // FiltroPreenchido method returning bool, which is found and invoked by reflection.
            if (filtro == null) return false;

            Type tipo = filtro.GetType();

            bool definido = (bool)tipo.GetMethod("FiltroPreenchido").Invoke(filtro, null);

            return definido;
        }


        /// <summary>
        /// Retorna a quantidade de registros de dados no dataset.
        /// </summary>
        public int Count()
        {
            // In Interna mode the count is the number of rows in SeqIndex; otherwise _dados must
            // be enumerable and its items are counted, and a null _dados gives 0.
            if (FonteDeDados == TipoSerializacao.Interna)
                return SeqIndex.Count;

            else if (_dados != null)
                return ((System.Collections.IEnumerable)_dados).Cast<object>().Count();

            return 0;
        }

        /// <summary>
        /// Collects public and non-public instance properties of the runtime type and of its direct
        /// base, which adds the base's private ones, and de-duplicates them by declaring type and
        /// name. It then drops named temporary tables not flagged for manual exclusion and clears
        /// the temporary tables of In/NotIn filters.
        /// </summary>
        protected void _ExecutarAoFinal()
        {
            var propriedades = this.GetType().GetProperties(
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .Concat(this.GetType().BaseType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            .DistinctBy(x => (x.DeclaringType, x.Name))
            .ToList();

            // Matches only properties typed exactly TabelaTemporaria; null values are removed
            // before the loop.
            var obj_tabelaTemporaria = propriedades.Where(x => x.PropertyType == typeof(TabelaTemporaria))
                                                    .Select(x => (TabelaTemporaria)x.GetValue(this))
                                                    .Where(x => x != null)
                                                    .ToList();

            if (obj_tabelaTemporaria != null)
            {
                foreach (TabelaTemporaria x in obj_tabelaTemporaria)
                {
                    if ((x != null) && (!string.IsNullOrWhiteSpace(x.Nome)) && (!x.ExcluirTabelaManualmente))
                    {
                        x.ExcluirTabela();
                    }
                }
            }

            // Matches only the four exact generic filter types; the type-name checks below pick
            // the element type so the value can be cast to FiltroInNotIn and its temporary table
            // removed.
            var obj_filtrosInOut_String = propriedades.Where(x => (x.PropertyType == typeof(FiltroIn<string[]>)) ||
                                                                  (x.PropertyType == typeof(FiltroNotIn<string[]>)) ||
                                                                  (x.PropertyType == typeof(FiltroIn<Int32[]>)) ||
                                                                  (x.PropertyType == typeof(FiltroNotIn<Int32[]>)))
                                       .Select(x => x.GetValue(this))
                                       .Where(x => x != null)
                                       .ToList();

            if (obj_filtrosInOut_String != null)
            {
                foreach (object x in obj_filtrosInOut_String)
                {
                    string nomeTipo = x.GetType().FullName;

                    if ((nomeTipo.Contains("FiltroIn")) || (nomeTipo.Contains("FiltroNotIn")))
                    {
                        if (nomeTipo.Contains("string[]", StringComparison.CurrentCultureIgnoreCase))
                        {
                            FiltroInNotIn<string[]> filtro_FiltroInNotIn_String = (FiltroInNotIn<string[]>)x;
                            filtro_FiltroInNotIn_String.ExcluirTabelaTemporaria();
                        }
                        else if (nomeTipo.Contains("Int32[]", StringComparison.CurrentCultureIgnoreCase))
                        {
                            FiltroInNotIn<int[]> filtro_FiltroInNotIn_Int = (FiltroInNotIn<int[]>)x;
                            filtro_FiltroInNotIn_Int.ExcluirTabelaTemporaria();
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Wraps the overridable _ObterOpcoesOrdenacao: null becomes an empty list and an exception
        /// becomes a failure result.
        /// </summary>
        public virtual ResultadoOperacao<List<OrdemRelatorioOutput>> ObterOpcoesOrdenacao()
        {
            try
            {
                var retorno = _ObterOpcoesOrdenacao() ?? new List<OrdemRelatorioOutput>();
                return ResultadoOperacao<List<OrdemRelatorioOutput>>.Sucesso(retorno);
            }
            catch (Exception erro)
            {
                return ObterResultadoOperacaoParaExcecao<List<OrdemRelatorioOutput>>.Obter(erro);
            }
        }

        /// <summary>
        /// Same wrapping for filter options: null becomes an empty list and an exception becomes a
        /// failure result.
        /// </summary>
        public virtual ResultadoOperacao<List<OpcoesFiltroDatasetOutput>> ObterOpcoesFiltros()
        {
            try
            {
                var retorno = _ObterOpcoesFiltros() ?? new List<OpcoesFiltroDatasetOutput>();
                return ResultadoOperacao<List<OpcoesFiltroDatasetOutput>>.Sucesso(retorno);
            }
            catch (Exception erro)
            {
                return ObterResultadoOperacaoParaExcecao<List<OpcoesFiltroDatasetOutput>>.Obter(erro);
            }
        }

        /// <summary>
        /// Defaults return empty lists; subclasses override these to publish their sort and filter
        /// options.
        /// </summary>
        protected virtual List<OrdemRelatorioOutput> _ObterOpcoesOrdenacao() => new List<OrdemRelatorioOutput>();
        protected virtual List<OpcoesFiltroDatasetOutput> _ObterOpcoesFiltros() => new List<OpcoesFiltroDatasetOutput>();

        /// <summary>
        /// Maps each item returned by EnumHelper to an entry whose Codigo is the item's Id and
        /// whose Descricao is its description, or its name when the description is empty.
        /// </summary>
        protected virtual List<OrdemRelatorioOutput> _ConverterEnumParaListaOrdemRelatorio<G>() where G : Enum
        {
            var retorno = new List<OrdemRelatorioOutput>();
            var lstItens = EnumHelper.GetList<G>();

            foreach (var item in lstItens)
            {
                retorno.Add(new OrdemRelatorioOutput
                {
                    Codigo = item.Id,
                    Descricao = string.IsNullOrEmpty(item.Description) ? item.Name : item.Description
                });
            }

            return retorno;
        }
        /// <summary>
        /// Like the sort-option conversion, but also keeps the item's Value as Codigo and its Id as
        /// Id.
        /// </summary>
        protected virtual List<OpcaoFiltroDatasetOutput> _ConverterEnumParaListaOpcaoFiltro<G>() where G : Enum
        {
            var retorno = new List<OpcaoFiltroDatasetOutput>();
            var lstItens = EnumHelper.GetList<G>();

            foreach (var item in lstItens)
            {
                retorno.Add(new OpcaoFiltroDatasetOutput
                {
                    Id = item.Id,
                    Codigo = item.Value,
                    Descricao = string.IsNullOrEmpty(item.Description) ? item.Name : item.Description
                });
            }

            return retorno;
        }

        /// <summary>
        /// Formats the period as "start até end" with dd/MM/yyyy dates and the placeholder
        /// __/__/____ for a missing side; a start date without an end gives "dd/MM/yyyy até
        /// __/__/____". The "/" in the format is the current culture's date separator.
        /// </summary>
        protected virtual string _MontarParametroPeriodo(DateTime? dataInicial, DateTime? dataFinal)
        {
            var periodo = "";

            if (dataInicial.PossuiValor() && dataFinal.PossuiValor())
            {
                periodo = $"{dataInicial.Value:dd/MM/yyyy} até {dataFinal.Value:dd/MM/yyyy}";
            }
            else if (dataInicial.PossuiValor())
            {
                periodo = $"{dataInicial.Value:dd/MM/yyyy} até __/__/____";
            }
            else if (dataFinal.PossuiValor())
            {
                periodo = $"__/__/____ até {dataFinal.Value:dd/MM/yyyy}";
            }
            else
            {
                periodo = $"__/__/____ até __/__/____";
            }

            return periodo;
        }
        /// <summary>
        /// A null period passes two nulls, so the text is the full placeholder.
        /// </summary>
        protected virtual string _MontarParametroPeriodo(FiltroPeriodo periodo)
        {
            return _MontarParametroPeriodo(periodo?.DataInicial, periodo?.DataFinal);
        }
        /// <summary>
        /// A null filter passes null for that side, which becomes the placeholder.
        /// </summary>
        protected virtual string _MontarParametroPeriodo(FiltroMaiorOuIgual<DateTime> dataInicial, FiltroMenorOuIgual<DateTime> dataFinal)
        {
            return _MontarParametroPeriodo(dataInicial?.Valor, dataFinal?.Valor);
        }
        protected virtual string _MontarParametroPeriodo(FiltroMaiorOuIgual<DateTime?> dataInicial, FiltroMenorOuIgual<DateTime?> dataFinal)
        {
            return _MontarParametroPeriodo(dataInicial?.Valor, dataFinal?.Valor);
        }
        /// <summary>
        /// An undefined filter, including a null one, gives the placeholder instead of a date.
        /// </summary>
        protected virtual string _MontarParametroData(FiltroIgual<DateTime> data)
        {
            if (!FiltroDefinido(data)) return "__/__/____";
            else return $"{data.Valor:dd/MM/yyyy}";
        }
        protected virtual string _MontarParametroData(FiltroIgual<DateTime?> data)
        {
            if (!FiltroDefinido(data)) return "__/__/____";
            else return $"{data.Valor:dd/MM/yyyy}";
        }
        /// <summary>
        /// Returns "Sim" only when the filter is filled and its value is exactly "S", compared
        /// case-sensitively.
        /// </summary>
        protected virtual string _MontarParametroSimNao(FiltroIgual<string> filtro)
        {
            if (!filtro.FiltroPreenchido() || filtro.Valor != "S")
                return "Não";
            else
                return "Sim";
        }
        protected virtual string _MontarParametroSimNao(bool filtro)
        {
            if (filtro == false)
                return "Não";
            else
                return "Sim";
        }
        /// <summary>
        /// Blank or whitespace text is replaced by valorQuandoVazio, which defaults to "Não".
        /// </summary>
        protected virtual string _MontarParametroString(string valorParametro, string valorQuandoVazio = "Não")
        {
            if (string.IsNullOrWhiteSpace(valorParametro))
                return valorQuandoVazio;
            else
                return valorParametro;
        }
        /// <summary>
        /// Valor is read dynamically and used only when it is a string; an unfilled filter or a
        /// non-string value falls back to valorQuandoVazio.
        /// </summary>
        protected virtual string _MontarParametroString(IFiltro filtro, string valorQuandoVazio = "Não")
        {
            var parametro = "";

            if (filtro.FiltroPreenchido())
            {
                if (((dynamic)filtro).Valor is string)
                    parametro = _MontarParametroString((string)((dynamic)filtro).Valor, valorQuandoVazio);
            }

            if (string.IsNullOrWhiteSpace(parametro))
                return valorQuandoVazio;
            else
                return parametro;
        }
        /// <summary>
        /// A string Valor is looked up by the enum's stored string value, an int or byte Valor by
        /// numeric id, and anything else or an unfilled filter uses the description of
        /// opcaoQuandoVazio; empty text ends as "Não".
        /// </summary>
        protected virtual string _MontarParametroEnum<TEnum>(IFiltro filtro, Enum opcaoQuandoVazio = null) where TEnum : struct, Enum
        {
            string texto;

            if (filtro.FiltroPreenchido())
            {
                if (((dynamic)filtro).Valor is string)
                {
                    texto = _MontarParametroEnum<TEnum>((string)((dynamic)filtro).Valor, opcaoQuandoVazio);
                }
                else if (((dynamic)filtro).Valor is int || ((dynamic)filtro).Valor is byte)
                {
                    texto = _MontarParametroEnum<TEnum>((int)((dynamic)filtro).Valor, opcaoQuandoVazio);
                }
                else
                {
                    texto = opcaoQuandoVazio.GetDescricaoItem();
                }
            }
            else
            {
                texto = opcaoQuandoVazio.GetDescricaoItem();
            }

            if (!string.IsNullOrWhiteSpace(texto))
                return texto;
            else
                return "Não";
        }
        protected virtual string _MontarParametroEnum<TEnum>(string opcao, Enum opcaoQuandoVazio = null) where TEnum : struct, Enum
        {
            string texto;

            // Maps the stored string to an enum member; when nothing matches, the description of
            // opcaoQuandoVazio is used.
            var enumFromDB = opcao.GetEnumFromStringValue<TEnum>();

            if (enumFromDB.HasValue)
                texto = enumFromDB.Value.GetDescricaoItem();
            else
                texto = opcaoQuandoVazio.GetDescricaoItem();

            if (!string.IsNullOrWhiteSpace(texto))
                return texto;
            else
                return "Não";
        }
        protected virtual string _MontarParametroEnum<TEnum>(int idOpcao, Enum opcaoQuandoVazio = null) where TEnum : struct, Enum
        {
            string texto;

            var enumFromDB = typeof(TEnum);

            // Verificar se existe o enum referente ao valor
            var existeEnum = Enum.IsDefined(enumFromDB, idOpcao);
            if (existeEnum)
            {
                // Boxing then unboxing is the cast a generic enum parameter allows; it succeeds
                // because the underlying type was checked to be int.
                TEnum enumDefinido = (TEnum)(object)idOpcao;
                texto = enumDefinido.GetDescricaoItem();
            }
            else
            {
                texto = opcaoQuandoVazio.GetDescricaoItem();
            }

            if (!string.IsNullOrWhiteSpace(texto))
                return texto;
            else
                return "Não";
        }
        /// <summary>
        /// The byte is widened to int and handled by the int overload.
        /// </summary>
        protected virtual string _MontarParametroEnum<TEnum>(byte idOpcao, Enum opcaoQuandoVazio = null) where TEnum : struct, Enum
        {
            return _MontarParametroEnum<TEnum>((int)idOpcao, opcaoQuandoVazio);
        }
        /// <summary>
        /// A null opcao uses the description of opcaoQuandoVazio, and empty text ends as "Não".
        /// </summary>
        protected virtual string _MontarParametroEnum(Enum opcao, Enum opcaoQuandoVazio = null)
        {
            string texto;

            if (opcao != null)
                texto = opcao.GetDescricaoItem();
            else
                texto = opcaoQuandoVazio.GetDescricaoItem();

            if (!string.IsNullOrWhiteSpace(texto))
                return texto;
            else
                return "Não";
        }
    }
}
