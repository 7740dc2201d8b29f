namespace Tordarix.DetectorTools.Resources.UpdateWS {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DTUpdatesSoap", Namespace="http://localhost/DetectorToolsWS/DTUpdates.asmx")]
    public class DTUpdates : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CheckForUpdatesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdatesOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public DTUpdates() {
            this.Url = global::Tordarix.DetectorTools.Resources.Properties.Settings.Default.Tordarix_DetectorTools_Resources_UpdateWS_DTUpdates;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event CheckForUpdatesCompletedEventHandler CheckForUpdatesCompleted;
        
        /// <remarks/>
        public event GetUpdatesCompletedEventHandler GetUpdatesCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTUpdates.asmx/CheckForUpdates", RequestNamespace="http://localhost/DetectorToolsWS/DTUpdates.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTUpdates.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CheckForUpdates(string strProgram, string strVersion, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ref System.Nullable<bool> blCurrent) {
            object[] results = this.Invoke("CheckForUpdates", new object[] {
                        strProgram,
                        strVersion,
                        blCurrent});
            blCurrent = ((System.Nullable<bool>)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CheckForUpdatesAsync(string strProgram, string strVersion, System.Nullable<bool> blCurrent) {
            this.CheckForUpdatesAsync(strProgram, strVersion, blCurrent, null);
        }
        
        /// <remarks/>
        public void CheckForUpdatesAsync(string strProgram, string strVersion, System.Nullable<bool> blCurrent, object userState) {
            if ((this.CheckForUpdatesOperationCompleted == null)) {
                this.CheckForUpdatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckForUpdatesOperationCompleted);
            }
            this.InvokeAsync("CheckForUpdates", new object[] {
                        strProgram,
                        strVersion,
                        blCurrent}, this.CheckForUpdatesOperationCompleted, userState);
        }
        
        private void OnCheckForUpdatesOperationCompleted(object arg) {
            if ((this.CheckForUpdatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckForUpdatesCompleted(this, new CheckForUpdatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTUpdates.asmx/GetUpdates", RequestNamespace="http://localhost/DetectorToolsWS/DTUpdates.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTUpdates.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUpdates(string strProgram, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] baEncZip) {
            object[] results = this.Invoke("GetUpdates", new object[] {
                        strProgram,
                        baEncZip});
            baEncZip = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetUpdatesAsync(string strProgram, byte[] baEncZip) {
            this.GetUpdatesAsync(strProgram, baEncZip, null);
        }
        
        /// <remarks/>
        public void GetUpdatesAsync(string strProgram, byte[] baEncZip, object userState) {
            if ((this.GetUpdatesOperationCompleted == null)) {
                this.GetUpdatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdatesOperationCompleted);
            }
            this.InvokeAsync("GetUpdates", new object[] {
                        strProgram,
                        baEncZip}, this.GetUpdatesOperationCompleted, userState);
        }
        
        private void OnGetUpdatesOperationCompleted(object arg) {
            if ((this.GetUpdatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdatesCompleted(this, new GetUpdatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
