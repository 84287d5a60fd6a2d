/*
 * Checks the WPF screens without running WPF, using the built resources and the source text. One
 * test collects pack URIs and relative XAML paths from the .cs and .xaml files under
 * Integrador/src and MiveMex/src and checks that each one names a key in Integrador.g.resources.
 * Another test checks that the alert sound beside the assembly loads and has a RIFF/WAVE header.
 * The theory finds the Control array that a screen's code passes to Validation.Validate and checks
 * each control's XAML binding for validation rules and a path on its model type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Security.Tests.Forms
{
    /// <summary>
    /// O WPF não roda aqui: as telas se leem pelos recursos que o build gera (Integrador.g.resources) e
    /// pelo XAML e o código que as abrem e salvam.
    /// </summary>
    public class RecursosDasTelasTests
    {
        /// <summary>
        /// Used to find controls by their x:Name attribute.
        /// </summary>
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Walks up from the test binaries until a folder holds Security.sln; if none does, pasta
        /// becomes null and the loop throws.
        /// </summary>
        static string Raiz()
        {
            var pasta = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(pasta.FullName, "Security.sln")))
                pasta = pasta.Parent;
            return pasta.FullName;
        }

        static HashSet<string> ChavesDoGResources()
        {
            var chaves = new HashSet<string>();
            // The keys are lower-case paths, and compiled XAML appears under a .baml name, so the
            // collected paths are normalised to that form before comparing.
            using (var fluxo = typeof(Integrador.MoradorForm).Assembly.GetManifestResourceStream("Integrador.g.resources"))
            using (var leitor = new ResourceReader(fluxo))
            {
                IDictionaryEnumerator item = leitor.GetEnumerator();
                while (item.MoveNext())
                    chaves.Add((string)item.Key);
            }
            return chaves;
        }

        [Fact]
        public void CadaPackUriDoCodigoEDoXamlEstaNosRecursosGerados()
        {
            var raiz = Raiz();
            var usadas = new HashSet<string>();
            foreach (var pasta in new[] { "Integrador/src", "MiveMex/src" })
            {
                var src = Path.Combine(raiz, pasta);
                foreach (var arquivo in Directory.GetFiles(src, "*.*", SearchOption.AllDirectories).Where(a => a.EndsWith(".cs") || a.EndsWith(".xaml")))
                {
                    var texto = File.ReadAllText(arquivo);
                    // pack://application:,,,/x e /Integrador;component/x partem da raiz do assembly
                    foreach (Match m in Regex.Matches(texto, @"(?:pack://application:,,,/|/Integrador;component/)(?:Integrador;component/)?([^""'\s]+)"))
                        usadas.Add(m.Groups[1].Value);
                    // um caminho relativo no XAML parte da pasta do próprio XAML
                    if (arquivo.EndsWith(".xaml"))
                    {
                        // The XAML file's folder relative to src, with forward slashes; for
                        // src/View/NovaVisita.xaml this is "View".
                        var pastaDoXaml = Path.GetDirectoryName(arquivo).Substring(src.Length).Replace('\\', '/').Trim('/');
                        // Values containing braces or colons are skipped, which leaves out
                        // bindings and full URIs. A leading "/" starts at the assembly root;
                        // otherwise Source="img/a.png" in View becomes View/img/a.png.
                        foreach (Match m in Regex.Matches(texto, @"(?:StartupUri|Source|ImageSource)=""([^""{:]+\.(?:xaml|png|jpg|ico|gif|bmp))"""))
                            usadas.Add(m.Groups[1].Value.StartsWith("/") ? m.Groups[1].Value.Substring(1) : (pastaDoXaml == "" ? "" : pastaDoXaml + "/") + m.Groups[1].Value);
                    }
                }
            }

            var chaves = ChavesDoGResources();
            var chavesUsadas = usadas.Select(u => Uri.UnescapeDataString(u).ToLowerInvariant()).Select(u => u.EndsWith(".xaml") ? u.Substring(0, u.Length - 5) + ".baml" : u).ToList();
            // These two known entries make sure the scan found paths at all, so an empty scan
            // cannot pass.
            Assert.Contains("resources/morador.png", chavesUsadas);
            Assert.Contains("mainwindow.baml", chavesUsadas);
            var faltam = chavesUsadas.Where(c => !chaves.Contains(c)).ToList();
            Assert.True(faltam.Count == 0, "fora de Integrador.g.resources: " + string.Join(", ", faltam));
        }

        [Fact]
        public void SomDeAlertaDeEventoVaiAoLadoDoExeComoWav()
        {
            // Load throws when the file is missing or unreadable.
            var som = Path.Combine(Path.GetDirectoryName(typeof(Integrador.MoradorForm).Assembly.Location), "Resources", "alerta_evento.wav");
            using (var player = new System.Media.SoundPlayer(som))
                player.Load();
            // Bytes 4 to 7 hold the chunk size and are not checked.
            var cabecalho = File.ReadAllBytes(som).Take(16).ToArray();
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(cabecalho, 0, 4));
            Assert.Equal("WAVEfmt ", System.Text.Encoding.ASCII.GetString(cabecalho, 8, 8));
        }

        /// <summary>
        /// Validation.Validate só valida um campo pela binding da sua propriedade (Text ou SelectedValue):
        /// cada campo que o Salvar de uma tela entrega a ela tem de ter, no XAML, essa binding com uma
        /// regra de ValidationRules.cs e um caminho que o modelo da tela (o DataContext ou o Source) tem.
        /// </summary>
        [Theory]
        [InlineData("NovoMorador")]
        [InlineData("NovoVeiculo")]
        [InlineData("ModuloStatus")]
        [InlineData("View/NovaVisita")]
        public void CadaCampoQueOSalvarValidaTemRegraEBindingNoModeloDaTela(string tela)
        {
            var src = Path.Combine(Raiz(), "Integrador/src");
            var codigo = File.ReadAllText(Path.Combine(src, tela + ".xaml.cs"));
            var xaml = XDocument.Load(Path.Combine(src, tela + ".xaml"));
            // Captures the array's name and its element list. \1 requires the later
            // Validation.Validate(ref ...) call to use the same name, with no closing brace
            // between them.
            var lista = Regex.Match(codigo, @"Control\[\]\s+(\w+)\s*=\s*(?:new\s+Control\[\]\s*)?\{([^}]*)\};(?:(?!\}).)*?Validation\.Validate\(ref \1\)", RegexOptions.Singleline);
            Assert.True(lista.Success, "a lista de campos do Salvar");
            var campos = lista.Groups[2].Value.Split(',').Select(c => c.Trim().Replace("this.", "")).ToList();
            var programa = typeof(Integrador.MoradorForm).Assembly;

            foreach (var campo in campos)
            {
                // Single fails unless exactly one element has this x:Name.
                var controle = xaml.Descendants().Single(e => (string)e.Attribute(X + "Name") == campo);
                var propriedade = controle.Name.LocalName == "TextBox" ? "Text" : "SelectedValue";
                // Reads the property element, such as TextBox.Text, which must hold exactly one
                // child.
                var binding = controle.Elements(controle.Name.Namespace + (controle.Name.LocalName + "." + propriedade)).Elements().Single();
                Assert.Equal("Binding", binding.Name.LocalName);
                var regras = binding.Elements().Single(e => e.Name.LocalName == "Binding.ValidationRules").Elements().Select(e => e.Name.LocalName).ToList();
                Assert.NotEmpty(regras);
                // Each rule's element name must be a type in the Integrador namespace of the
                // program's assembly.
                Assert.All(regras, r => Assert.NotNull(programa.GetType("Integrador." + r)));

                // The model is the Binding.Source child if there is one; otherwise it is the
                // nearest DataContext property element found walking up from the control itself.
                var modelo = binding.Elements().Where(e => e.Name.LocalName == "Binding.Source").Elements().FirstOrDefault()
                    ?? controle.AncestorsAndSelf().Select(a => a.Elements().FirstOrDefault(e => e.Name.LocalName.EndsWith(".DataContext"))).First(d => d != null).Elements().Single();
                // The type comes from the element's clr-namespace and its local name, and the
                // binding's Path must be one of its properties.
                var espaco = Regex.Match(modelo.Name.NamespaceName, "clr-namespace:([^;]+)").Groups[1].Value;
                var tipo = programa.GetType(espaco + "." + modelo.Name.LocalName);
                Assert.NotNull(tipo);
                Assert.NotNull(tipo.GetProperty((string)binding.Attribute("Path")));
            }
        }
    }
}
