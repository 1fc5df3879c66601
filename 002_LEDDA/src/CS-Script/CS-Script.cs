/*
 * Compiles C# source text in memory at run time and runs it. The compiler gets references to
 * System.Data, System.Xml and every loaded assembly in the current domain that has a file
 * location, so the script can use the host's types. On any compile error it returns false and runs
 * nothing. Otherwise it creates a DATIMRules instance and late-binds its Main with the connection
 * string, the establishment type and three flags.
 */
using System;
using System.Reflection;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
namespace CS_Script
{
    class CS_Script
    {
        public bool ExecuteSource(string sourceText, string sConnStr,int iTypEtab ,bool bAbsSSR, bool bAbsLS, bool bAbsPSY)
        {
            CSharpCodeProvider codeProvider = new CSharpCodeProvider();
            ICodeCompiler icc = codeProvider.CreateCompiler();
            CompilerParameters parameters = new CompilerParameters();
            

            parameters.GenerateExecutable = false;
            parameters.GenerateInMemory = true;
            parameters.OutputAssembly = "CS-Script-Tmp-Junk";
            parameters.MainClass = "DATIMRules.Main";
            parameters.IncludeDebugInformation = false;
            parameters.CompilerOptions = "/optimize";

            parameters.ReferencedAssemblies.Add("System.Data.dll");
            parameters.ReferencedAssemblies.Add("System.Xml.dll");
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Assemblies loaded from memory have an empty Location and cannot be handed to the
                // compiler by path, so they are skipped.
                if (a.Location != "")
                    parameters.ReferencedAssemblies.Add(a.Location);
            }
            CompilerResults results = icc.CompileAssemblyFromSource(parameters, sourceText);
            // Compiler messages are not passed on, so the caller only learns that compilation
            // failed.
            if (results.Errors.HasErrors)
            {
                return false;
            }
           
            // The script must declare a type named exactly DATIMRules outside any namespace, with
            // a public parameterless constructor, or this lookup finds nothing.
            Object o = results.CompiledAssembly.CreateInstance("DATIMRules");
            Type t = o.GetType();
            MethodInfo mi = t.GetMethod("Main");
            // Main must accept exactly these five values in this order (string, int, bool, bool,
            // bool). Exceptions thrown inside it reach the caller wrapped in
            // TargetInvocationException.
            object[] lateBoundParams = new object[] { sConnStr, iTypEtab, bAbsSSR, bAbsLS, bAbsPSY };
            mi.Invoke(o, lateBoundParams);
            if (File.Exists("CS-Script-Tmp-Junk"))
                File.Delete("CS-Script-Tmp-Junk");
            return true;
        }
    }
}
