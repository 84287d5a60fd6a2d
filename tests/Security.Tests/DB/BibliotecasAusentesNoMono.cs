using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using MiveMex.DB;

namespace Security.Tests.DB
{
    /// <summary>
    /// O Entity Framework percorre todos os tipos do Integrador.exe (configuração, modelo e
    /// migrações), e sob o Mono os que citam bibliotecas que ele não tem (PresentationFramework,
    /// PresentationCore, System.DirectoryServices.AccountManagement) não carregam. Estes testes dão ao
    /// Mono substitutas vazias dessas bibliotecas, só com os tipos que o programa cita, para que a
    /// leitura dos tipos passe; nenhum código delas roda.
    /// </summary>
    internal static class BibliotecasAusentesNoMono
    {
        static BibliotecasAusentesNoMono()
        {
            if (AppDomain.CurrentDomain.FriendlyName == "varredura")
            {
                return;
            }
            // Os tipos que o programa cita dessas bibliotecas saem das falhas de resolução das suas
            // referências de tipo, lidas num domínio à parte (onde as falhas ficam) ...
            // O domínio à parte lê cópias dos assemblies (ShadowCopyFiles): as falhas que o Mono guarda
            // numa imagem carregada ficam nas cópias, não nas imagens deste domínio.
            var configuracao = AppDomain.CurrentDomain.SetupInformation;
            configuracao.ShadowCopyFiles = "true";
            configuracao.CachePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "varredura-" + Guid.NewGuid().ToString("N"));
            var varredura = AppDomain.CreateDomain("varredura", null, configuracao);
            varredura.DoCallBack(VarreduraDeTipos.Varrer);
            var tipos = (string[])varredura.GetData("tipos");
            AppDomain.Unload(varredura);
            System.IO.Directory.Delete(configuracao.CachePath, true);
            // ... e cada um vira aqui uma classe, interface (pelo nome) ou struct vazia.
            var substitutos = tipos.Select(t => t.Split('|')[2]).Distinct().ToDictionary(nome => nome, nome => AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(nome), AssemblyBuilderAccess.Run));
            var modulos = substitutos.ToDictionary(par => par.Key, par => par.Value.DefineDynamicModule(par.Key));
            foreach (var tipo in tipos.Select(t => t.Split('|')))
            {
                var modulo = modulos[tipo[2]];
                if (tipo[0] == "valuetype")
                    modulo.DefineType(tipo[1], TypeAttributes.Public | TypeAttributes.Sealed, typeof(ValueType)).CreateType();
                else if (System.Text.RegularExpressions.Regex.IsMatch(tipo[1].Substring(tipo[1].LastIndexOf('.') + 1), "^I[A-Z]"))
                    modulo.DefineType(tipo[1], TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract).CreateType();
                else
                    modulo.DefineType(tipo[1], TypeAttributes.Public | TypeAttributes.Class).CreateType();
            }
            AppDomain.CurrentDomain.AssemblyResolve += (origem, args) => substitutos.TryGetValue(args.Name.Split(',')[0], out var substituto) ? substituto : null;
        }

        /// <summary>
        /// Roda ao carregar o assembly de testes, antes que algum teste cite um tipo do programa que
        /// dependa dessas bibliotecas: o Mono guarda a primeira falha de carga e não pergunta de novo.
        /// Sob o .NET Framework as bibliotecas reais carregam e nada muda.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Registrar()
        {
            // Os testes rodam em paralelo e muitos esperam em threads do pool (servidores substitutos, leitores
            // dos controladores): com o mínimo do Mono, um ConnectAsync().Wait de 3 s do programa passa do prazo.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
        }
    }

    /// <summary>
    /// Roda no domínio à parte: lista os tipos que o programa e suas bibliotecas citam das ausentes.
    /// </summary>
    internal static class VarreduraDeTipos
    {
        public static void Varrer()
        {
            // Bibliotecas vazias no lugar das ausentes: a falha de cada tipo diz o seu nome.
            var vazias = new System.Collections.Generic.Dictionary<string, Assembly>();
            AppDomain.CurrentDomain.AssemblyResolve += (origem, args) =>
            {
                var nome = args.Name.Split(',')[0];
                if (nome.EndsWith(".resources"))
                    return null;
                if (!vazias.TryGetValue(nome, out var vazia))
                    vazias[nome] = vazia = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(nome), AssemblyBuilderAccess.Run);
                return vazia;
            };
            var tipos = new System.Collections.Generic.HashSet<string>();
            var programa = typeof(IntegradorDbContext).Assembly;
            foreach (var modulo in programa.GetReferencedAssemblies().Select(CarregarOuNulo).Where(a => a != null).Concat(new[] { programa }).Select(a => a.ManifestModule))
            {
                for (var token = 0x01000001; ; token++)
                {
                    try
                    {
                        modulo.ResolveType(token);
                    }
                    catch (ArgumentException)
                    {
                        break;
                    }
                    catch (Exception erro)
                    {
                        var tipo = System.Text.RegularExpressions.Regex.Match(erro.Message, "expected (class|valuetype) '([^']+)' in assembly '([^,']+),");
                        if (tipo.Success)
                        {
                            tipos.Add(tipo.Groups[1].Value + "|" + tipo.Groups[2].Value + "|" + tipo.Groups[3].Value);
                        }
                    }
                }
            }
            AppDomain.CurrentDomain.SetData("tipos", tipos.ToArray());
        }

        private static Assembly CarregarOuNulo(AssemblyName nome)
        {
            try
            {
                return Assembly.Load(nome);
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>O net48 não traz o atributo; o compilador o reconhece pelo nome.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
