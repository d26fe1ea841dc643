/*
 * Gives a COM client a Main that lives in a separate application domain. CreateMainObject copies
 * the current base and private bin paths and points configuration at CAWSClient.dll.config under
 * Registry.GetInstallDirectory. It then creates Main there by its full assembly name. Because Main
 * derives from MarshalByRefObject, the caller gets a proxy, and each call crosses into that
 * domain.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using System.Net.Security;

using System.Security.Cryptography.X509Certificates;

namespace CAWSClient {
    [ProgId("CAWSClient.Factory")]
    public class Factory {
        public Factory() {
        }
 
             
        public Main CreateMainObject() {
            
            AppDomain currDom = Thread.GetDomain();
            AppDomainSetup currSetup = currDom.SetupInformation; 

            AppDomainSetup newSetup = new AppDomainSetup();
            newSetup.ApplicationBase = currSetup.ApplicationBase;
            newSetup.PrivateBinPath = currSetup.PrivateBinPath;
            newSetup.ApplicationName = "CAWSClient";
            newSetup.ConfigurationFile = "file:///" + Registry.GetInstallDirectory() + "\\CAWSClient.dll.config";
            
            AppDomain  newDom = AppDomain.CreateDomain("cawsclient_domain",null,newSetup);
            
            string ASSEMBLY = "CAWSClient, Version=1.0.0.12, Culture=neutral, PublicKeyToken=513a34c10a53e558"; 
            System.Runtime.Remoting.ObjectHandle objHandle = newDom.CreateInstance(ASSEMBLY,  "CAWSClient.Main" );
           
            return (Main)objHandle.Unwrap();
            
        }
        



    }
}
