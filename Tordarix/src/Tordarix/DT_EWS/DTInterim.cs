namespace Tordarix.DT_EWS {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DTInterimSoap", Namespace="http://localhost/DetectorToolsWS/DTInterim.asmx")]
    public class DTInterim : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ServiceVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAssembledSoftwareFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDistributedSoftwareVersionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDistributedSoftwareFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNavdarSoftwareVersionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNavdarSoftwareFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNavdarSoftwareDirectoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDatabaseFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDatabaseRMQFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDatabaseRMQFileVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDatabaseRMQInitFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ValidateSerialNumberOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateVersionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRamCodeFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMACZipFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMACZipFileByPartsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLocationFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLocationsVersionByTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDistributedSoftwareFilesByTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDistributedSoftwareFileByTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDistributedSoftwareVersionsByTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDatabaseFirmwareVersionsByTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMasterVersionsByTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAppVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllActiveDevicesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllModulesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllPreferencesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetBLEConfigTablesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDeviceImagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDeviceRamcodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDeviceModulesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSupportedDevicesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDefaultImagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetApplImagesOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public DTInterim() {
            this.Url = global::Tordarix.Properties.Settings.Default.Tordarix_DT_EWS_DTInterim;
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
        
        public event ServiceVersionCompletedEventHandler ServiceVersionCompleted;
        
        public event GetAssembledSoftwareFileCompletedEventHandler GetAssembledSoftwareFileCompleted;
        
        public event GetDistributedSoftwareVersionsCompletedEventHandler GetDistributedSoftwareVersionsCompleted;
        
        public event GetDistributedSoftwareFilesCompletedEventHandler GetDistributedSoftwareFilesCompleted;
        
        public event GetNavdarSoftwareVersionsCompletedEventHandler GetNavdarSoftwareVersionsCompleted;
        
        public event GetNavdarSoftwareFilesCompletedEventHandler GetNavdarSoftwareFilesCompleted;
        
        public event GetNavdarSoftwareDirectoryCompletedEventHandler GetNavdarSoftwareDirectoryCompleted;
        
        public event GetDatabaseFileCompletedEventHandler GetDatabaseFileCompleted;
        
        public event GetDatabaseRMQFileCompletedEventHandler GetDatabaseRMQFileCompleted;
        
        public event GetDatabaseRMQFileVersionCompletedEventHandler GetDatabaseRMQFileVersionCompleted;
        
        public event GetDatabaseRMQInitFilesCompletedEventHandler GetDatabaseRMQInitFilesCompleted;
        
        public event ValidateSerialNumberCompletedEventHandler ValidateSerialNumberCompleted;
        
        public event UpdateVersionsCompletedEventHandler UpdateVersionsCompleted;
        
        public event GetRamCodeFileCompletedEventHandler GetRamCodeFileCompleted;
        
        public event GetMACZipFileCompletedEventHandler GetMACZipFileCompleted;
        
        public event GetMACZipFileByPartsCompletedEventHandler GetMACZipFileByPartsCompleted;
        
        public event GetLocationFileCompletedEventHandler GetLocationFileCompleted;
        
        public event GetLocationsVersionByTypeCompletedEventHandler GetLocationsVersionByTypeCompleted;
        
        public event GetDistributedSoftwareFilesByTypeCompletedEventHandler GetDistributedSoftwareFilesByTypeCompleted;
        
        public event GetDistributedSoftwareFileByTypeCompletedEventHandler GetDistributedSoftwareFileByTypeCompleted;
        
        public event GetDistributedSoftwareVersionsByTypeCompletedEventHandler GetDistributedSoftwareVersionsByTypeCompleted;
        
        public event GetDatabaseFirmwareVersionsByTypeCompletedEventHandler GetDatabaseFirmwareVersionsByTypeCompleted;
        
        public event GetMasterVersionsByTypeCompletedEventHandler GetMasterVersionsByTypeCompleted;
        
        public event GetAppVersionCompletedEventHandler GetAppVersionCompleted;
        
        public event GetAllActiveDevicesCompletedEventHandler GetAllActiveDevicesCompleted;
        
        public event GetAllModulesCompletedEventHandler GetAllModulesCompleted;
        
        public event GetAllPreferencesCompletedEventHandler GetAllPreferencesCompleted;
        
        public event GetBLEConfigTablesCompletedEventHandler GetBLEConfigTablesCompleted;
        
        public event GetDeviceImagesCompletedEventHandler GetDeviceImagesCompleted;
        
        public event GetDeviceRamcodeCompletedEventHandler GetDeviceRamcodeCompleted;
        
        public event GetDeviceModulesCompletedEventHandler GetDeviceModulesCompleted;
        
        public event GetSupportedDevicesCompletedEventHandler GetSupportedDevicesCompleted;
        
        public event GetDefaultImagesCompletedEventHandler GetDefaultImagesCompleted;
        
        public event GetApplImagesCompletedEventHandler GetApplImagesCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/ServiceVersion", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ServiceVersion() {
            object[] results = this.Invoke("ServiceVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        public void ServiceVersionAsync() {
            this.ServiceVersionAsync(null);
        }
        
        public void ServiceVersionAsync(object userState) {
            if ((this.ServiceVersionOperationCompleted == null)) {
                this.ServiceVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnServiceVersionOperationCompleted);
            }
            this.InvokeAsync("ServiceVersion", new object[0], this.ServiceVersionOperationCompleted, userState);
        }
        
        private void OnServiceVersionOperationCompleted(object arg) {
            if ((this.ServiceVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ServiceVersionCompleted(this, new ServiceVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetAssembledSoftwareFile", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAssembledSoftwareFile(string strDeviceName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteFile) {
            object[] results = this.Invoke("GetAssembledSoftwareFile", new object[] {
                        strDeviceName,
                        byteFile});
            byteFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetAssembledSoftwareFileAsync(string strDeviceName, byte[] byteFile) {
            this.GetAssembledSoftwareFileAsync(strDeviceName, byteFile, null);
        }
        
        public void GetAssembledSoftwareFileAsync(string strDeviceName, byte[] byteFile, object userState) {
            if ((this.GetAssembledSoftwareFileOperationCompleted == null)) {
                this.GetAssembledSoftwareFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAssembledSoftwareFileOperationCompleted);
            }
            this.InvokeAsync("GetAssembledSoftwareFile", new object[] {
                        strDeviceName,
                        byteFile}, this.GetAssembledSoftwareFileOperationCompleted, userState);
        }
        
        private void OnGetAssembledSoftwareFileOperationCompleted(object arg) {
            if ((this.GetAssembledSoftwareFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAssembledSoftwareFileCompleted(this, new GetAssembledSoftwareFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDistributedSoftwareVersions", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDistributedSoftwareVersions(string strDeviceName, ref string strCSVVersions) {
            object[] results = this.Invoke("GetDistributedSoftwareVersions", new object[] {
                        strDeviceName,
                        strCSVVersions});
            strCSVVersions = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDistributedSoftwareVersionsAsync(string strDeviceName, string strCSVVersions) {
            this.GetDistributedSoftwareVersionsAsync(strDeviceName, strCSVVersions, null);
        }
        
        public void GetDistributedSoftwareVersionsAsync(string strDeviceName, string strCSVVersions, object userState) {
            if ((this.GetDistributedSoftwareVersionsOperationCompleted == null)) {
                this.GetDistributedSoftwareVersionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDistributedSoftwareVersionsOperationCompleted);
            }
            this.InvokeAsync("GetDistributedSoftwareVersions", new object[] {
                        strDeviceName,
                        strCSVVersions}, this.GetDistributedSoftwareVersionsOperationCompleted, userState);
        }
        
        private void OnGetDistributedSoftwareVersionsOperationCompleted(object arg) {
            if ((this.GetDistributedSoftwareVersionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDistributedSoftwareVersionsCompleted(this, new GetDistributedSoftwareVersionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDistributedSoftwareFiles", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDistributedSoftwareFiles(string strDeviceName, string strType, byte bMajor, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile) {
            object[] results = this.Invoke("GetDistributedSoftwareFiles", new object[] {
                        strDeviceName,
                        strType,
                        bMajor,
                        byteEncFile});
            byteEncFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDistributedSoftwareFilesAsync(string strDeviceName, string strType, byte bMajor, byte[] byteEncFile) {
            this.GetDistributedSoftwareFilesAsync(strDeviceName, strType, bMajor, byteEncFile, null);
        }
        
        public void GetDistributedSoftwareFilesAsync(string strDeviceName, string strType, byte bMajor, byte[] byteEncFile, object userState) {
            if ((this.GetDistributedSoftwareFilesOperationCompleted == null)) {
                this.GetDistributedSoftwareFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDistributedSoftwareFilesOperationCompleted);
            }
            this.InvokeAsync("GetDistributedSoftwareFiles", new object[] {
                        strDeviceName,
                        strType,
                        bMajor,
                        byteEncFile}, this.GetDistributedSoftwareFilesOperationCompleted, userState);
        }
        
        private void OnGetDistributedSoftwareFilesOperationCompleted(object arg) {
            if ((this.GetDistributedSoftwareFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDistributedSoftwareFilesCompleted(this, new GetDistributedSoftwareFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetNavdarSoftwareVersions", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetNavdarSoftwareVersions(ref string strCSVVersions) {
            object[] results = this.Invoke("GetNavdarSoftwareVersions", new object[] {
                        strCSVVersions});
            strCSVVersions = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetNavdarSoftwareVersionsAsync(string strCSVVersions) {
            this.GetNavdarSoftwareVersionsAsync(strCSVVersions, null);
        }
        
        public void GetNavdarSoftwareVersionsAsync(string strCSVVersions, object userState) {
            if ((this.GetNavdarSoftwareVersionsOperationCompleted == null)) {
                this.GetNavdarSoftwareVersionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetNavdarSoftwareVersionsOperationCompleted);
            }
            this.InvokeAsync("GetNavdarSoftwareVersions", new object[] {
                        strCSVVersions}, this.GetNavdarSoftwareVersionsOperationCompleted, userState);
        }
        
        private void OnGetNavdarSoftwareVersionsOperationCompleted(object arg) {
            if ((this.GetNavdarSoftwareVersionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetNavdarSoftwareVersionsCompleted(this, new GetNavdarSoftwareVersionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetNavdarSoftwareFiles", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetNavdarSoftwareFiles(byte bFileType, byte bMajor, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile) {
            object[] results = this.Invoke("GetNavdarSoftwareFiles", new object[] {
                        bFileType,
                        bMajor,
                        byteEncFile});
            byteEncFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetNavdarSoftwareFilesAsync(byte bFileType, byte bMajor, byte[] byteEncFile) {
            this.GetNavdarSoftwareFilesAsync(bFileType, bMajor, byteEncFile, null);
        }
        
        public void GetNavdarSoftwareFilesAsync(byte bFileType, byte bMajor, byte[] byteEncFile, object userState) {
            if ((this.GetNavdarSoftwareFilesOperationCompleted == null)) {
                this.GetNavdarSoftwareFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetNavdarSoftwareFilesOperationCompleted);
            }
            this.InvokeAsync("GetNavdarSoftwareFiles", new object[] {
                        bFileType,
                        bMajor,
                        byteEncFile}, this.GetNavdarSoftwareFilesOperationCompleted, userState);
        }
        
        private void OnGetNavdarSoftwareFilesOperationCompleted(object arg) {
            if ((this.GetNavdarSoftwareFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetNavdarSoftwareFilesCompleted(this, new GetNavdarSoftwareFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetNavdarSoftwareDirectory", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetNavdarSoftwareDirectory(byte bFileType, byte bMajor, int nSection, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] baEncData) {
            object[] results = this.Invoke("GetNavdarSoftwareDirectory", new object[] {
                        bFileType,
                        bMajor,
                        nSection,
                        baEncData});
            baEncData = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetNavdarSoftwareDirectoryAsync(byte bFileType, byte bMajor, int nSection, byte[] baEncData) {
            this.GetNavdarSoftwareDirectoryAsync(bFileType, bMajor, nSection, baEncData, null);
        }
        
        public void GetNavdarSoftwareDirectoryAsync(byte bFileType, byte bMajor, int nSection, byte[] baEncData, object userState) {
            if ((this.GetNavdarSoftwareDirectoryOperationCompleted == null)) {
                this.GetNavdarSoftwareDirectoryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetNavdarSoftwareDirectoryOperationCompleted);
            }
            this.InvokeAsync("GetNavdarSoftwareDirectory", new object[] {
                        bFileType,
                        bMajor,
                        nSection,
                        baEncData}, this.GetNavdarSoftwareDirectoryOperationCompleted, userState);
        }
        
        private void OnGetNavdarSoftwareDirectoryOperationCompleted(object arg) {
            if ((this.GetNavdarSoftwareDirectoryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetNavdarSoftwareDirectoryCompleted(this, new GetNavdarSoftwareDirectoryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDatabaseFile", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDatabaseFile(int nDBValidationType, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile, ref string strEncCurrentDBDate) {
            object[] results = this.Invoke("GetDatabaseFile", new object[] {
                        nDBValidationType,
                        byteEncFile,
                        strEncCurrentDBDate});
            byteEncFile = ((byte[])(results[1]));
            strEncCurrentDBDate = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        public void GetDatabaseFileAsync(int nDBValidationType, byte[] byteEncFile, string strEncCurrentDBDate) {
            this.GetDatabaseFileAsync(nDBValidationType, byteEncFile, strEncCurrentDBDate, null);
        }
        
        public void GetDatabaseFileAsync(int nDBValidationType, byte[] byteEncFile, string strEncCurrentDBDate, object userState) {
            if ((this.GetDatabaseFileOperationCompleted == null)) {
                this.GetDatabaseFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDatabaseFileOperationCompleted);
            }
            this.InvokeAsync("GetDatabaseFile", new object[] {
                        nDBValidationType,
                        byteEncFile,
                        strEncCurrentDBDate}, this.GetDatabaseFileOperationCompleted, userState);
        }
        
        private void OnGetDatabaseFileOperationCompleted(object arg) {
            if ((this.GetDatabaseFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDatabaseFileCompleted(this, new GetDatabaseFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDatabaseRMQFile", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDatabaseRMQFile(int nDBType, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile) {
            object[] results = this.Invoke("GetDatabaseRMQFile", new object[] {
                        nDBType,
                        byteEncFile});
            byteEncFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDatabaseRMQFileAsync(int nDBType, byte[] byteEncFile) {
            this.GetDatabaseRMQFileAsync(nDBType, byteEncFile, null);
        }
        
        public void GetDatabaseRMQFileAsync(int nDBType, byte[] byteEncFile, object userState) {
            if ((this.GetDatabaseRMQFileOperationCompleted == null)) {
                this.GetDatabaseRMQFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDatabaseRMQFileOperationCompleted);
            }
            this.InvokeAsync("GetDatabaseRMQFile", new object[] {
                        nDBType,
                        byteEncFile}, this.GetDatabaseRMQFileOperationCompleted, userState);
        }
        
        private void OnGetDatabaseRMQFileOperationCompleted(object arg) {
            if ((this.GetDatabaseRMQFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDatabaseRMQFileCompleted(this, new GetDatabaseRMQFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDatabaseRMQFileVersion", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDatabaseRMQFileVersion(int nDBType, ref string strEncVersion) {
            object[] results = this.Invoke("GetDatabaseRMQFileVersion", new object[] {
                        nDBType,
                        strEncVersion});
            strEncVersion = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDatabaseRMQFileVersionAsync(int nDBType, string strEncVersion) {
            this.GetDatabaseRMQFileVersionAsync(nDBType, strEncVersion, null);
        }
        
        public void GetDatabaseRMQFileVersionAsync(int nDBType, string strEncVersion, object userState) {
            if ((this.GetDatabaseRMQFileVersionOperationCompleted == null)) {
                this.GetDatabaseRMQFileVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDatabaseRMQFileVersionOperationCompleted);
            }
            this.InvokeAsync("GetDatabaseRMQFileVersion", new object[] {
                        nDBType,
                        strEncVersion}, this.GetDatabaseRMQFileVersionOperationCompleted, userState);
        }
        
        private void OnGetDatabaseRMQFileVersionOperationCompleted(object arg) {
            if ((this.GetDatabaseRMQFileVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDatabaseRMQFileVersionCompleted(this, new GetDatabaseRMQFileVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDatabaseRMQInitFiles", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDatabaseRMQInitFiles(int nDBType, ref string strEncVersion, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncDBFile, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncInitFile) {
            object[] results = this.Invoke("GetDatabaseRMQInitFiles", new object[] {
                        nDBType,
                        strEncVersion,
                        byteEncDBFile,
                        byteEncInitFile});
            strEncVersion = ((string)(results[1]));
            byteEncDBFile = ((byte[])(results[2]));
            byteEncInitFile = ((byte[])(results[3]));
            return ((string)(results[0]));
        }
        
        public void GetDatabaseRMQInitFilesAsync(int nDBType, string strEncVersion, byte[] byteEncDBFile, byte[] byteEncInitFile) {
            this.GetDatabaseRMQInitFilesAsync(nDBType, strEncVersion, byteEncDBFile, byteEncInitFile, null);
        }
        
        public void GetDatabaseRMQInitFilesAsync(int nDBType, string strEncVersion, byte[] byteEncDBFile, byte[] byteEncInitFile, object userState) {
            if ((this.GetDatabaseRMQInitFilesOperationCompleted == null)) {
                this.GetDatabaseRMQInitFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDatabaseRMQInitFilesOperationCompleted);
            }
            this.InvokeAsync("GetDatabaseRMQInitFiles", new object[] {
                        nDBType,
                        strEncVersion,
                        byteEncDBFile,
                        byteEncInitFile}, this.GetDatabaseRMQInitFilesOperationCompleted, userState);
        }
        
        private void OnGetDatabaseRMQInitFilesOperationCompleted(object arg) {
            if ((this.GetDatabaseRMQInitFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDatabaseRMQInitFilesCompleted(this, new GetDatabaseRMQInitFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/ValidateSerialNumber", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ValidateSerialNumber(string strEncSerialNum, ref int nDBType) {
            object[] results = this.Invoke("ValidateSerialNumber", new object[] {
                        strEncSerialNum,
                        nDBType});
            nDBType = ((int)(results[1]));
            return ((string)(results[0]));
        }
        
        public void ValidateSerialNumberAsync(string strEncSerialNum, int nDBType) {
            this.ValidateSerialNumberAsync(strEncSerialNum, nDBType, null);
        }
        
        public void ValidateSerialNumberAsync(string strEncSerialNum, int nDBType, object userState) {
            if ((this.ValidateSerialNumberOperationCompleted == null)) {
                this.ValidateSerialNumberOperationCompleted = new System.Threading.SendOrPostCallback(this.OnValidateSerialNumberOperationCompleted);
            }
            this.InvokeAsync("ValidateSerialNumber", new object[] {
                        strEncSerialNum,
                        nDBType}, this.ValidateSerialNumberOperationCompleted, userState);
        }
        
        private void OnValidateSerialNumberOperationCompleted(object arg) {
            if ((this.ValidateSerialNumberCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ValidateSerialNumberCompleted(this, new ValidateSerialNumberCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/UpdateVersions", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateVersions(string strEncSerialNum, string strEncVersionType, string strEncVersion, ref int nRecords) {
            object[] results = this.Invoke("UpdateVersions", new object[] {
                        strEncSerialNum,
                        strEncVersionType,
                        strEncVersion,
                        nRecords});
            nRecords = ((int)(results[1]));
            return ((string)(results[0]));
        }
        
        public void UpdateVersionsAsync(string strEncSerialNum, string strEncVersionType, string strEncVersion, int nRecords) {
            this.UpdateVersionsAsync(strEncSerialNum, strEncVersionType, strEncVersion, nRecords, null);
        }
        
        public void UpdateVersionsAsync(string strEncSerialNum, string strEncVersionType, string strEncVersion, int nRecords, object userState) {
            if ((this.UpdateVersionsOperationCompleted == null)) {
                this.UpdateVersionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateVersionsOperationCompleted);
            }
            this.InvokeAsync("UpdateVersions", new object[] {
                        strEncSerialNum,
                        strEncVersionType,
                        strEncVersion,
                        nRecords}, this.UpdateVersionsOperationCompleted, userState);
        }
        
        private void OnUpdateVersionsOperationCompleted(object arg) {
            if ((this.UpdateVersionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateVersionsCompleted(this, new UpdateVersionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetRamCodeFile", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetRamCodeFile(string strDeviceName, string strBootVersion, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile) {
            object[] results = this.Invoke("GetRamCodeFile", new object[] {
                        strDeviceName,
                        strBootVersion,
                        byteEncFile});
            byteEncFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetRamCodeFileAsync(string strDeviceName, string strBootVersion, byte[] byteEncFile) {
            this.GetRamCodeFileAsync(strDeviceName, strBootVersion, byteEncFile, null);
        }
        
        public void GetRamCodeFileAsync(string strDeviceName, string strBootVersion, byte[] byteEncFile, object userState) {
            if ((this.GetRamCodeFileOperationCompleted == null)) {
                this.GetRamCodeFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRamCodeFileOperationCompleted);
            }
            this.InvokeAsync("GetRamCodeFile", new object[] {
                        strDeviceName,
                        strBootVersion,
                        byteEncFile}, this.GetRamCodeFileOperationCompleted, userState);
        }
        
        private void OnGetRamCodeFileOperationCompleted(object arg) {
            if ((this.GetRamCodeFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRamCodeFileCompleted(this, new GetRamCodeFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetMACZipFile", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMACZipFile(string strType, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile) {
            object[] results = this.Invoke("GetMACZipFile", new object[] {
                        strType,
                        byteEncFile});
            byteEncFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetMACZipFileAsync(string strType, byte[] byteEncFile) {
            this.GetMACZipFileAsync(strType, byteEncFile, null);
        }
        
        public void GetMACZipFileAsync(string strType, byte[] byteEncFile, object userState) {
            if ((this.GetMACZipFileOperationCompleted == null)) {
                this.GetMACZipFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMACZipFileOperationCompleted);
            }
            this.InvokeAsync("GetMACZipFile", new object[] {
                        strType,
                        byteEncFile}, this.GetMACZipFileOperationCompleted, userState);
        }
        
        private void OnGetMACZipFileOperationCompleted(object arg) {
            if ((this.GetMACZipFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMACZipFileCompleted(this, new GetMACZipFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetMACZipFileByParts", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMACZipFileByParts(string strType, int nPart, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile) {
            object[] results = this.Invoke("GetMACZipFileByParts", new object[] {
                        strType,
                        nPart,
                        byteEncFile});
            byteEncFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetMACZipFileByPartsAsync(string strType, int nPart, byte[] byteEncFile) {
            this.GetMACZipFileByPartsAsync(strType, nPart, byteEncFile, null);
        }
        
        public void GetMACZipFileByPartsAsync(string strType, int nPart, byte[] byteEncFile, object userState) {
            if ((this.GetMACZipFileByPartsOperationCompleted == null)) {
                this.GetMACZipFileByPartsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMACZipFileByPartsOperationCompleted);
            }
            this.InvokeAsync("GetMACZipFileByParts", new object[] {
                        strType,
                        nPart,
                        byteEncFile}, this.GetMACZipFileByPartsOperationCompleted, userState);
        }
        
        private void OnGetMACZipFileByPartsOperationCompleted(object arg) {
            if ((this.GetMACZipFileByPartsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMACZipFileByPartsCompleted(this, new GetMACZipFileByPartsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetLocationFile", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetLocationFile(string strEncName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile) {
            object[] results = this.Invoke("GetLocationFile", new object[] {
                        strEncName,
                        byteEncFile});
            byteEncFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetLocationFileAsync(string strEncName, byte[] byteEncFile) {
            this.GetLocationFileAsync(strEncName, byteEncFile, null);
        }
        
        public void GetLocationFileAsync(string strEncName, byte[] byteEncFile, object userState) {
            if ((this.GetLocationFileOperationCompleted == null)) {
                this.GetLocationFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLocationFileOperationCompleted);
            }
            this.InvokeAsync("GetLocationFile", new object[] {
                        strEncName,
                        byteEncFile}, this.GetLocationFileOperationCompleted, userState);
        }
        
        private void OnGetLocationFileOperationCompleted(object arg) {
            if ((this.GetLocationFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLocationFileCompleted(this, new GetLocationFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetLocationsVersionByType", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetLocationsVersionByType(int nDBValidationType, int nDBFileType, ref string strEncVersion, ref string strEncName) {
            object[] results = this.Invoke("GetLocationsVersionByType", new object[] {
                        nDBValidationType,
                        nDBFileType,
                        strEncVersion,
                        strEncName});
            strEncVersion = ((string)(results[1]));
            strEncName = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        public void GetLocationsVersionByTypeAsync(int nDBValidationType, int nDBFileType, string strEncVersion, string strEncName) {
            this.GetLocationsVersionByTypeAsync(nDBValidationType, nDBFileType, strEncVersion, strEncName, null);
        }
        
        public void GetLocationsVersionByTypeAsync(int nDBValidationType, int nDBFileType, string strEncVersion, string strEncName, object userState) {
            if ((this.GetLocationsVersionByTypeOperationCompleted == null)) {
                this.GetLocationsVersionByTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLocationsVersionByTypeOperationCompleted);
            }
            this.InvokeAsync("GetLocationsVersionByType", new object[] {
                        nDBValidationType,
                        nDBFileType,
                        strEncVersion,
                        strEncName}, this.GetLocationsVersionByTypeOperationCompleted, userState);
        }
        
        private void OnGetLocationsVersionByTypeOperationCompleted(object arg) {
            if ((this.GetLocationsVersionByTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLocationsVersionByTypeCompleted(this, new GetLocationsVersionByTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDistributedSoftwareFilesByType", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDistributedSoftwareFilesByType(int nDeviceType, string strType, byte bMajor, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile) {
            object[] results = this.Invoke("GetDistributedSoftwareFilesByType", new object[] {
                        nDeviceType,
                        strType,
                        bMajor,
                        byteEncFile});
            byteEncFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDistributedSoftwareFilesByTypeAsync(int nDeviceType, string strType, byte bMajor, byte[] byteEncFile) {
            this.GetDistributedSoftwareFilesByTypeAsync(nDeviceType, strType, bMajor, byteEncFile, null);
        }
        
        public void GetDistributedSoftwareFilesByTypeAsync(int nDeviceType, string strType, byte bMajor, byte[] byteEncFile, object userState) {
            if ((this.GetDistributedSoftwareFilesByTypeOperationCompleted == null)) {
                this.GetDistributedSoftwareFilesByTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDistributedSoftwareFilesByTypeOperationCompleted);
            }
            this.InvokeAsync("GetDistributedSoftwareFilesByType", new object[] {
                        nDeviceType,
                        strType,
                        bMajor,
                        byteEncFile}, this.GetDistributedSoftwareFilesByTypeOperationCompleted, userState);
        }
        
        private void OnGetDistributedSoftwareFilesByTypeOperationCompleted(object arg) {
            if ((this.GetDistributedSoftwareFilesByTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDistributedSoftwareFilesByTypeCompleted(this, new GetDistributedSoftwareFilesByTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDistributedSoftwareFileByType", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDistributedSoftwareFileByType(int nDeviceType, string strType, byte bMajor, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] ref byte[] byteEncFile) {
            object[] results = this.Invoke("GetDistributedSoftwareFileByType", new object[] {
                        nDeviceType,
                        strType,
                        bMajor,
                        byteEncFile});
            byteEncFile = ((byte[])(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDistributedSoftwareFileByTypeAsync(int nDeviceType, string strType, byte bMajor, byte[] byteEncFile) {
            this.GetDistributedSoftwareFileByTypeAsync(nDeviceType, strType, bMajor, byteEncFile, null);
        }
        
        public void GetDistributedSoftwareFileByTypeAsync(int nDeviceType, string strType, byte bMajor, byte[] byteEncFile, object userState) {
            if ((this.GetDistributedSoftwareFileByTypeOperationCompleted == null)) {
                this.GetDistributedSoftwareFileByTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDistributedSoftwareFileByTypeOperationCompleted);
            }
            this.InvokeAsync("GetDistributedSoftwareFileByType", new object[] {
                        nDeviceType,
                        strType,
                        bMajor,
                        byteEncFile}, this.GetDistributedSoftwareFileByTypeOperationCompleted, userState);
        }
        
        private void OnGetDistributedSoftwareFileByTypeOperationCompleted(object arg) {
            if ((this.GetDistributedSoftwareFileByTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDistributedSoftwareFileByTypeCompleted(this, new GetDistributedSoftwareFileByTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDistributedSoftwareVersionsByType", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDistributedSoftwareVersionsByType(int nDeviceType, ref string strCSVVersions) {
            object[] results = this.Invoke("GetDistributedSoftwareVersionsByType", new object[] {
                        nDeviceType,
                        strCSVVersions});
            strCSVVersions = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDistributedSoftwareVersionsByTypeAsync(int nDeviceType, string strCSVVersions) {
            this.GetDistributedSoftwareVersionsByTypeAsync(nDeviceType, strCSVVersions, null);
        }
        
        public void GetDistributedSoftwareVersionsByTypeAsync(int nDeviceType, string strCSVVersions, object userState) {
            if ((this.GetDistributedSoftwareVersionsByTypeOperationCompleted == null)) {
                this.GetDistributedSoftwareVersionsByTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDistributedSoftwareVersionsByTypeOperationCompleted);
            }
            this.InvokeAsync("GetDistributedSoftwareVersionsByType", new object[] {
                        nDeviceType,
                        strCSVVersions}, this.GetDistributedSoftwareVersionsByTypeOperationCompleted, userState);
        }
        
        private void OnGetDistributedSoftwareVersionsByTypeOperationCompleted(object arg) {
            if ((this.GetDistributedSoftwareVersionsByTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDistributedSoftwareVersionsByTypeCompleted(this, new GetDistributedSoftwareVersionsByTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDatabaseFirmwareVersionsByType", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDatabaseFirmwareVersionsByType(int nDeviceId, int nModuleId, ref string strCSVVersions) {
            object[] results = this.Invoke("GetDatabaseFirmwareVersionsByType", new object[] {
                        nDeviceId,
                        nModuleId,
                        strCSVVersions});
            strCSVVersions = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDatabaseFirmwareVersionsByTypeAsync(int nDeviceId, int nModuleId, string strCSVVersions) {
            this.GetDatabaseFirmwareVersionsByTypeAsync(nDeviceId, nModuleId, strCSVVersions, null);
        }
        
        public void GetDatabaseFirmwareVersionsByTypeAsync(int nDeviceId, int nModuleId, string strCSVVersions, object userState) {
            if ((this.GetDatabaseFirmwareVersionsByTypeOperationCompleted == null)) {
                this.GetDatabaseFirmwareVersionsByTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDatabaseFirmwareVersionsByTypeOperationCompleted);
            }
            this.InvokeAsync("GetDatabaseFirmwareVersionsByType", new object[] {
                        nDeviceId,
                        nModuleId,
                        strCSVVersions}, this.GetDatabaseFirmwareVersionsByTypeOperationCompleted, userState);
        }
        
        private void OnGetDatabaseFirmwareVersionsByTypeOperationCompleted(object arg) {
            if ((this.GetDatabaseFirmwareVersionsByTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDatabaseFirmwareVersionsByTypeCompleted(this, new GetDatabaseFirmwareVersionsByTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetMasterVersionsByType", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMasterVersionsByType(int nDeviceType, ref string strVersion) {
            object[] results = this.Invoke("GetMasterVersionsByType", new object[] {
                        nDeviceType,
                        strVersion});
            strVersion = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetMasterVersionsByTypeAsync(int nDeviceType, string strVersion) {
            this.GetMasterVersionsByTypeAsync(nDeviceType, strVersion, null);
        }
        
        public void GetMasterVersionsByTypeAsync(int nDeviceType, string strVersion, object userState) {
            if ((this.GetMasterVersionsByTypeOperationCompleted == null)) {
                this.GetMasterVersionsByTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMasterVersionsByTypeOperationCompleted);
            }
            this.InvokeAsync("GetMasterVersionsByType", new object[] {
                        nDeviceType,
                        strVersion}, this.GetMasterVersionsByTypeOperationCompleted, userState);
        }
        
        private void OnGetMasterVersionsByTypeOperationCompleted(object arg) {
            if ((this.GetMasterVersionsByTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMasterVersionsByTypeCompleted(this, new GetMasterVersionsByTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetAppVersion", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAppVersion(int nAppId, ref string strVersion) {
            object[] results = this.Invoke("GetAppVersion", new object[] {
                        nAppId,
                        strVersion});
            strVersion = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetAppVersionAsync(int nAppId, string strVersion) {
            this.GetAppVersionAsync(nAppId, strVersion, null);
        }
        
        public void GetAppVersionAsync(int nAppId, string strVersion, object userState) {
            if ((this.GetAppVersionOperationCompleted == null)) {
                this.GetAppVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAppVersionOperationCompleted);
            }
            this.InvokeAsync("GetAppVersion", new object[] {
                        nAppId,
                        strVersion}, this.GetAppVersionOperationCompleted, userState);
        }
        
        private void OnGetAppVersionOperationCompleted(object arg) {
            if ((this.GetAppVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAppVersionCompleted(this, new GetAppVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetAllActiveDevices", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAllActiveDevices(ref string xmlDevices) {
            object[] results = this.Invoke("GetAllActiveDevices", new object[] {
                        xmlDevices});
            xmlDevices = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetAllActiveDevicesAsync(string xmlDevices) {
            this.GetAllActiveDevicesAsync(xmlDevices, null);
        }
        
        public void GetAllActiveDevicesAsync(string xmlDevices, object userState) {
            if ((this.GetAllActiveDevicesOperationCompleted == null)) {
                this.GetAllActiveDevicesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllActiveDevicesOperationCompleted);
            }
            this.InvokeAsync("GetAllActiveDevices", new object[] {
                        xmlDevices}, this.GetAllActiveDevicesOperationCompleted, userState);
        }
        
        private void OnGetAllActiveDevicesOperationCompleted(object arg) {
            if ((this.GetAllActiveDevicesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllActiveDevicesCompleted(this, new GetAllActiveDevicesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetAllModules", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAllModules(ref string xmlModules) {
            object[] results = this.Invoke("GetAllModules", new object[] {
                        xmlModules});
            xmlModules = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetAllModulesAsync(string xmlModules) {
            this.GetAllModulesAsync(xmlModules, null);
        }
        
        public void GetAllModulesAsync(string xmlModules, object userState) {
            if ((this.GetAllModulesOperationCompleted == null)) {
                this.GetAllModulesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllModulesOperationCompleted);
            }
            this.InvokeAsync("GetAllModules", new object[] {
                        xmlModules}, this.GetAllModulesOperationCompleted, userState);
        }
        
        private void OnGetAllModulesOperationCompleted(object arg) {
            if ((this.GetAllModulesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllModulesCompleted(this, new GetAllModulesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetAllPreferences", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAllPreferences(ref string xmlPreferences) {
            object[] results = this.Invoke("GetAllPreferences", new object[] {
                        xmlPreferences});
            xmlPreferences = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetAllPreferencesAsync(string xmlPreferences) {
            this.GetAllPreferencesAsync(xmlPreferences, null);
        }
        
        public void GetAllPreferencesAsync(string xmlPreferences, object userState) {
            if ((this.GetAllPreferencesOperationCompleted == null)) {
                this.GetAllPreferencesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllPreferencesOperationCompleted);
            }
            this.InvokeAsync("GetAllPreferences", new object[] {
                        xmlPreferences}, this.GetAllPreferencesOperationCompleted, userState);
        }
        
        private void OnGetAllPreferencesOperationCompleted(object arg) {
            if ((this.GetAllPreferencesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllPreferencesCompleted(this, new GetAllPreferencesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetBLEConfigTables", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetBLEConfigTables(ref string xmlBLE) {
            object[] results = this.Invoke("GetBLEConfigTables", new object[] {
                        xmlBLE});
            xmlBLE = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetBLEConfigTablesAsync(string xmlBLE) {
            this.GetBLEConfigTablesAsync(xmlBLE, null);
        }
        
        public void GetBLEConfigTablesAsync(string xmlBLE, object userState) {
            if ((this.GetBLEConfigTablesOperationCompleted == null)) {
                this.GetBLEConfigTablesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetBLEConfigTablesOperationCompleted);
            }
            this.InvokeAsync("GetBLEConfigTables", new object[] {
                        xmlBLE}, this.GetBLEConfigTablesOperationCompleted, userState);
        }
        
        private void OnGetBLEConfigTablesOperationCompleted(object arg) {
            if ((this.GetBLEConfigTablesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetBLEConfigTablesCompleted(this, new GetBLEConfigTablesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDeviceImages", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDeviceImages(int n_DeviceId, ref string xmlImages) {
            object[] results = this.Invoke("GetDeviceImages", new object[] {
                        n_DeviceId,
                        xmlImages});
            xmlImages = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDeviceImagesAsync(int n_DeviceId, string xmlImages) {
            this.GetDeviceImagesAsync(n_DeviceId, xmlImages, null);
        }
        
        public void GetDeviceImagesAsync(int n_DeviceId, string xmlImages, object userState) {
            if ((this.GetDeviceImagesOperationCompleted == null)) {
                this.GetDeviceImagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDeviceImagesOperationCompleted);
            }
            this.InvokeAsync("GetDeviceImages", new object[] {
                        n_DeviceId,
                        xmlImages}, this.GetDeviceImagesOperationCompleted, userState);
        }
        
        private void OnGetDeviceImagesOperationCompleted(object arg) {
            if ((this.GetDeviceImagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDeviceImagesCompleted(this, new GetDeviceImagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDeviceRamcode", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDeviceRamcode(int n_DeviceId, ref string xmlRamcode) {
            object[] results = this.Invoke("GetDeviceRamcode", new object[] {
                        n_DeviceId,
                        xmlRamcode});
            xmlRamcode = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDeviceRamcodeAsync(int n_DeviceId, string xmlRamcode) {
            this.GetDeviceRamcodeAsync(n_DeviceId, xmlRamcode, null);
        }
        
        public void GetDeviceRamcodeAsync(int n_DeviceId, string xmlRamcode, object userState) {
            if ((this.GetDeviceRamcodeOperationCompleted == null)) {
                this.GetDeviceRamcodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDeviceRamcodeOperationCompleted);
            }
            this.InvokeAsync("GetDeviceRamcode", new object[] {
                        n_DeviceId,
                        xmlRamcode}, this.GetDeviceRamcodeOperationCompleted, userState);
        }
        
        private void OnGetDeviceRamcodeOperationCompleted(object arg) {
            if ((this.GetDeviceRamcodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDeviceRamcodeCompleted(this, new GetDeviceRamcodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDeviceModules", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDeviceModules(int n_DeviceId, int n_ModuleType, ref string xmlModules) {
            object[] results = this.Invoke("GetDeviceModules", new object[] {
                        n_DeviceId,
                        n_ModuleType,
                        xmlModules});
            xmlModules = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDeviceModulesAsync(int n_DeviceId, int n_ModuleType, string xmlModules) {
            this.GetDeviceModulesAsync(n_DeviceId, n_ModuleType, xmlModules, null);
        }
        
        public void GetDeviceModulesAsync(int n_DeviceId, int n_ModuleType, string xmlModules, object userState) {
            if ((this.GetDeviceModulesOperationCompleted == null)) {
                this.GetDeviceModulesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDeviceModulesOperationCompleted);
            }
            this.InvokeAsync("GetDeviceModules", new object[] {
                        n_DeviceId,
                        n_ModuleType,
                        xmlModules}, this.GetDeviceModulesOperationCompleted, userState);
        }
        
        private void OnGetDeviceModulesOperationCompleted(object arg) {
            if ((this.GetDeviceModulesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDeviceModulesCompleted(this, new GetDeviceModulesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetSupportedDevices", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetSupportedDevices(ref string xmlSupDevices) {
            object[] results = this.Invoke("GetSupportedDevices", new object[] {
                        xmlSupDevices});
            xmlSupDevices = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetSupportedDevicesAsync(string xmlSupDevices) {
            this.GetSupportedDevicesAsync(xmlSupDevices, null);
        }
        
        public void GetSupportedDevicesAsync(string xmlSupDevices, object userState) {
            if ((this.GetSupportedDevicesOperationCompleted == null)) {
                this.GetSupportedDevicesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSupportedDevicesOperationCompleted);
            }
            this.InvokeAsync("GetSupportedDevices", new object[] {
                        xmlSupDevices}, this.GetSupportedDevicesOperationCompleted, userState);
        }
        
        private void OnGetSupportedDevicesOperationCompleted(object arg) {
            if ((this.GetSupportedDevicesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSupportedDevicesCompleted(this, new GetSupportedDevicesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetDefaultImages", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDefaultImages(ref string xmlImages) {
            object[] results = this.Invoke("GetDefaultImages", new object[] {
                        xmlImages});
            xmlImages = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetDefaultImagesAsync(string xmlImages) {
            this.GetDefaultImagesAsync(xmlImages, null);
        }
        
        public void GetDefaultImagesAsync(string xmlImages, object userState) {
            if ((this.GetDefaultImagesOperationCompleted == null)) {
                this.GetDefaultImagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDefaultImagesOperationCompleted);
            }
            this.InvokeAsync("GetDefaultImages", new object[] {
                        xmlImages}, this.GetDefaultImagesOperationCompleted, userState);
        }
        
        private void OnGetDefaultImagesOperationCompleted(object arg) {
            if ((this.GetDefaultImagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDefaultImagesCompleted(this, new GetDefaultImagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/DetectorToolsWS/DTInterim.asmx/GetApplImages", RequestNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", ResponseNamespace="http://localhost/DetectorToolsWS/DTInterim.asmx", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetApplImages(ref string xmlImages) {
            object[] results = this.Invoke("GetApplImages", new object[] {
                        xmlImages});
            xmlImages = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        public void GetApplImagesAsync(string xmlImages) {
            this.GetApplImagesAsync(xmlImages, null);
        }
        
        public void GetApplImagesAsync(string xmlImages, object userState) {
            if ((this.GetApplImagesOperationCompleted == null)) {
                this.GetApplImagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetApplImagesOperationCompleted);
            }
            this.InvokeAsync("GetApplImages", new object[] {
                        xmlImages}, this.GetApplImagesOperationCompleted, userState);
        }
        
        private void OnGetApplImagesOperationCompleted(object arg) {
            if ((this.GetApplImagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetApplImagesCompleted(this, new GetApplImagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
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
