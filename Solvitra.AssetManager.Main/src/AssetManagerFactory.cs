/*
 * Keeps one asset manager per type in a static dictionary and accepts only the Perforce type. On
 * the first request it loads a Perforce assembly built for the current process bitness, creates
 * the implementation by reflection and caches it. Later calls return the cached object whatever
 * connection arguments they pass. The overload without connection arguments only returns an
 * instance that already exists. While the instance is being constructed, a resolve handler looks
 * for its dependencies in an x64 or x86 folder, using platformCode set just before.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Infrastructure.Enums;

namespace Solvitra.AssetManager.Main
{
    public class AssetManagerFactory
    {
        /// <summary>
        /// Keyed by type, so the first successful creation wins and any connection arguments passed
        /// later are ignored.
        /// </summary>
        private static readonly Dictionary<AssetManagerType, IAssetManager> Instances = new Dictionary<AssetManagerType, IAssetManager>();

        /// <summary>
        /// Holds "64" or "86"; it is written before the resolve handler is hooked because the
        /// handler reads it to build the folder name.
        /// </summary>
        private static string platformCode;

        public static IAssetManager GetInstance(AssetManagerType type, string host, string port, string workspace, string username, string password, string depotRoot)
        {
            // Passes a null logger and lets the description take its default empty string.
            return GetInstance(type, host, port, workspace, username, password, depotRoot, null);
        }

        public static IAssetManager GetInstance(AssetManagerType type, string host, string port, string workspace, string username, string password, string depotRoot, ILogger logger = null, string description = "")
        {
            if (type != AssetManagerType.Perforce)
            {
                throw new NotSupportedException("Asset manager type not supported: " + type);
            }

            // Attempt to get connection using password if available.
            bool useLogin = !String.IsNullOrEmpty(password);

            // Create connection 
            if (!Instances.ContainsKey(type))
            {
                // The implementation is asked to log in only when the password is non-empty.
                IAssetManager instanceOfP4 = CreateP4AssetManagerInstance(host, port, workspace, username, password, depotRoot, useLogin, logger, description);
                if(null == instanceOfP4)
                {
                    throw new Exception("Failed to create instance of P4AssetManager");
                }
             
                Instances.Add(type, instanceOfP4);
            }

            // For example, a second call with a different host still returns the connection
            // created by the first call.
            return Instances[type];
        }

        public static IAssetManager GetInstance(AssetManagerType type)
        {
            if (!Instances.ContainsKey(type))
                throw new Exception("Instance of " + type + " asset manager not found. Use GetInstance with connection params to create new instance.");
            return Instances[type];
        }

        private static IAssetManager CreateP4AssetManagerInstance(string host, string port, string workspace,
                                                                  string username, string password, string depotRoot,
                                                                  bool useLogin, ILogger logger, string description)
        {
            // An 8-byte pointer means a 64-bit process, which gives the file name
            // Solvitra.AssetManager.Perforce64.dll.
            platformCode = IntPtr.Size == 8 ? "64" : "86";

            string fileName = "Solvitra.AssetManager.Perforce" + platformCode + ".dll";
            string assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);

            // Hooked before loading so dependencies the implementation needs while being
            // constructed are found. It is unhooked once construction ends, whether it succeeds or
            // throws.
            AppDomain.CurrentDomain.AssemblyResolve += AppDomain_AssemblyResolve;
            Console.WriteLine("Loading file: " + assemblyPath);
            var assembly = System.Reflection.Assembly.LoadFile(assemblyPath);
            Type p4AssetManagerType = assembly.GetType("Solvitra.AssetManager.Perforce.P4AssetManager");

            IAssetManager instanceOfP4 = null;
            try
            {
                // The argument order must match a constructor on the loaded type, or creation
                // fails.
                instanceOfP4 = (IAssetManager)Activator.CreateInstance(p4AssetManagerType, host, port, workspace, username, password, depotRoot, useLogin, logger, description);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the constructor's own exception instead of the reflection wrapper, so
                // callers see the real cause.
                throw ex.InnerException;
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= AppDomain_AssemblyResolve;
            }
            
            return instanceOfP4;
        }

        private static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Dependencies are looked up in a folder named x64 or x86 under the application base
            // directory, where the main assembly is loaded from.
            string platformFolder = "x" + platformCode;
            // A full assembly name such as "Name, Version=..., Culture=..." is cut at the first
            // comma to get the simple file name.
            string assemblyName = args.Name.Split(',')[0] + ".dll";

            string assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, platformFolder, assemblyName);

            Console.WriteLine("Loading file: " + assemblyPath);
            if (File.Exists(assemblyPath))
            {
                return Assembly.LoadFile(assemblyPath);
            }
            // Returning null lets the runtime go on with its normal failure for an unresolved
            // assembly.
            return null;
        } 
    }
}
