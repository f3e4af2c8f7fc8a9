namespace UnattendedInstallation.Log {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class UnattendedInstallation {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UnattendedInstallation() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("UnattendedInstallation.Log.UnattendedInstallation", typeof(UnattendedInstallation).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ACCESS_DENIED {
            get {
                return ResourceManager.GetString("ACCESS_DENIED", resourceCulture);
            }
        }
        
        internal static string Agent_Has_Installed {
            get {
                return ResourceManager.GetString("Agent_Has_Installed", resourceCulture);
            }
        }
        
        internal static string Agent_Not_Exist {
            get {
                return ResourceManager.GetString("Agent_Not_Exist", resourceCulture);
            }
        }
        
        internal static string All_Error {
            get {
                return ResourceManager.GetString("All_Error", resourceCulture);
            }
        }
        
        internal static string AnswerFile_Has_Been_Used {
            get {
                return ResourceManager.GetString("AnswerFile_Has_Been_Used", resourceCulture);
            }
        }
        
        internal static string AnswerFile_Not_Found {
            get {
                return ResourceManager.GetString("AnswerFile_Not_Found", resourceCulture);
            }
        }
        
        internal static string Can_Not_Connect {
            get {
                return ResourceManager.GetString("Can_Not_Connect", resourceCulture);
            }
        }
        
        internal static string Check_Environment_Finish {
            get {
                return ResourceManager.GetString("Check_Environment_Finish", resourceCulture);
            }
        }
        
        internal static string Check_Password {
            get {
                return ResourceManager.GetString("Check_Password", resourceCulture);
            }
        }
        
        internal static string CheckEnvironmentFile_Not_Found {
            get {
                return ResourceManager.GetString("CheckEnvironmentFile_Not_Found", resourceCulture);
            }
        }
        
        internal static string Config_Info_List {
            get {
                return ResourceManager.GetString("Config_Info_List", resourceCulture);
            }
        }
        
        internal static string Connection_Timeout {
            get {
                return ResourceManager.GetString("Connection_Timeout", resourceCulture);
            }
        }
        
        internal static string Copy_Installation_Files_Error {
            get {
                return ResourceManager.GetString("Copy_Installation_Files_Error", resourceCulture);
            }
        }
        
        internal static string Create_AnswerFile_Failed {
            get {
                return ResourceManager.GetString("Create_AnswerFile_Failed", resourceCulture);
            }
        }
        
        internal static string Create_AnswerFile_Successed {
            get {
                return ResourceManager.GetString("Create_AnswerFile_Successed", resourceCulture);
            }
        }
        
        internal static string Create_Listener_Failed {
            get {
                return ResourceManager.GetString("Create_Listener_Failed", resourceCulture);
            }
        }
        
        internal static string DataCab_Not_Found {
            get {
                return ResourceManager.GetString("DataCab_Not_Found", resourceCulture);
            }
        }
        
        internal static string NorreZoDat_Not_Found {
            get {
                return ResourceManager.GetString("NorreZoDat_Not_Found", resourceCulture);
            }
        }
        
        internal static string End_Installation {
            get {
                return ResourceManager.GetString("End_Installation", resourceCulture);
            }
        }
        
        internal static string End_Manager_Installation {
            get {
                return ResourceManager.GetString("End_Manager_Installation", resourceCulture);
            }
        }
        
        internal static string End_Unzip_File {
            get {
                return ResourceManager.GetString("End_Unzip_File", resourceCulture);
            }
        }
        
        internal static string Error_IPv4_Host {
            get {
                return ResourceManager.GetString("Error_IPv4_Host", resourceCulture);
            }
        }
        
        internal static string Error_IPv6_Host {
            get {
                return ResourceManager.GetString("Error_IPv6_Host", resourceCulture);
            }
        }
        
        internal static string File_Not_Found {
            get {
                return ResourceManager.GetString("File_Not_Found", resourceCulture);
            }
        }
        
        internal static string Finished {
            get {
                return ResourceManager.GetString("Finished", resourceCulture);
            }
        }
        
        internal static string Getting_and_Creating_temp_folder {
            get {
                return ResourceManager.GetString("Getting_and_Creating_temp_folder", resourceCulture);
            }
        }
        
        internal static string Info_WaitExit {
            get {
                return ResourceManager.GetString("Info_WaitExit", resourceCulture);
            }
        }
        
        internal static string Listen_Message_Failed {
            get {
                return ResourceManager.GetString("Listen_Message_Failed", resourceCulture);
            }
        }
        
        internal static string Manager_Has_Installed {
            get {
                return ResourceManager.GetString("Manager_Has_Installed", resourceCulture);
            }
        }
        
        internal static string Manager_Not_Exist {
            get {
                return ResourceManager.GetString("Manager_Not_Exist", resourceCulture);
            }
        }
        
        internal static string Need_Enter_Password {
            get {
                return ResourceManager.GetString("Need_Enter_Password", resourceCulture);
            }
        }
        
        internal static string NET_FrameworkVersion_Error {
            get {
                return ResourceManager.GetString("NET_FrameworkVersion_Error", resourceCulture);
            }
        }
        
        internal static string NET_FrameworkVersion_NotSP1 {
            get {
                return ResourceManager.GetString("NET_FrameworkVersion_NotSP1", resourceCulture);
            }
        }
        
        internal static string Passphrase_Is_Empty {
            get {
                return ResourceManager.GetString("Passphrase_Is_Empty", resourceCulture);
            }
        }
        
        internal static string Path_Format_Correct {
            get {
                return ResourceManager.GetString("Path_Format_Correct", resourceCulture);
            }
        }
        
        internal static string Path_Format_Error {
            get {
                return ResourceManager.GetString("Path_Format_Error", resourceCulture);
            }
        }
        
        internal static string Port_Format_Error {
            get {
                return ResourceManager.GetString("Port_Format_Error", resourceCulture);
            }
        }
        
        internal static string Preparations_Before_Installation {
            get {
                return ResourceManager.GetString("Preparations_Before_Installation", resourceCulture);
            }
        }
        
        internal static string Prepare_Check_Environment {
            get {
                return ResourceManager.GetString("Prepare_Check_Environment", resourceCulture);
            }
        }
        
        internal static string Process_has_been_Exist {
            get {
                return ResourceManager.GetString("Process_has_been_Exist", resourceCulture);
            }
        }
        
        internal static string Product_Wrong {
            get {
                return ResourceManager.GetString("Product_Wrong", resourceCulture);
            }
        }
        
        internal static string ProductType_Wrong {
            get {
                return ResourceManager.GetString("ProductType_Wrong", resourceCulture);
            }
        }
        
        internal static string Remove_Check_Files {
            get {
                return ResourceManager.GetString("Remove_Check_Files", resourceCulture);
            }
        }
        
        internal static string Remove_Installation_Files {
            get {
                return ResourceManager.GetString("Remove_Installation_Files", resourceCulture);
            }
        }
        
        internal static string Removing_NetShare {
            get {
                return ResourceManager.GetString("Removing_NetShare", resourceCulture);
            }
        }
        
        internal static string Removing_NetShare_Error {
            get {
                return ResourceManager.GetString("Removing_NetShare_Error", resourceCulture);
            }
        }
        
        internal static string SetupIni_Not_Found {
            get {
                return ResourceManager.GetString("SetupIni_Not_Found", resourceCulture);
            }
        }
        
        internal static string Start_Copy_File {
            get {
                return ResourceManager.GetString("Start_Copy_File", resourceCulture);
            }
        }
        
        internal static string Start_Installation {
            get {
                return ResourceManager.GetString("Start_Installation", resourceCulture);
            }
        }
        
        internal static string Start_Manager_Installation {
            get {
                return ResourceManager.GetString("Start_Manager_Installation", resourceCulture);
            }
        }
        
        internal static string Start_Unzip_File {
            get {
                return ResourceManager.GetString("Start_Unzip_File", resourceCulture);
            }
        }
        
        internal static string This_OS_Is_ServerCore {
            get {
                return ResourceManager.GetString("This_OS_Is_ServerCore", resourceCulture);
            }
        }
        
        internal static string This_OS_Not_ServerCore {
            get {
                return ResourceManager.GetString("This_OS_Not_ServerCore", resourceCulture);
            }
        }
        
        internal static string Type_Wrong_Agent {
            get {
                return ResourceManager.GetString("Type_Wrong_Agent", resourceCulture);
            }
        }
        
        internal static string Type_Wrong_Manager {
            get {
                return ResourceManager.GetString("Type_Wrong_Manager", resourceCulture);
            }
        }
        
        internal static string Unzip_Files {
            get {
                return ResourceManager.GetString("Unzip_Files", resourceCulture);
            }
        }
        
        internal static string Username_Format_Error {
            get {
                return ResourceManager.GetString("Username_Format_Error", resourceCulture);
            }
        }
        
        internal static string Wait_Message_Timeout {
            get {
                return ResourceManager.GetString("Wait_Message_Timeout", resourceCulture);
            }
        }
        
        internal static string Warning_Check_Exist_Dir {
            get {
                return ResourceManager.GetString("Warning_Check_Exist_Dir", resourceCulture);
            }
        }
        
        internal static string Warning_Check_Exist_NetShare {
            get {
                return ResourceManager.GetString("Warning_Check_Exist_NetShare", resourceCulture);
            }
        }
        
        internal static string Warning_Copy_Installation_Files_Try_Rename {
            get {
                return ResourceManager.GetString("Warning_Copy_Installation_Files_Try_Rename", resourceCulture);
            }
        }
        
        internal static string Warning_More_Than_One_IP {
            get {
                return ResourceManager.GetString("Warning_More_Than_One_IP", resourceCulture);
            }
        }
        
        internal static string Warning_Try_To_Listen {
            get {
                return ResourceManager.GetString("Warning_Try_To_Listen", resourceCulture);
            }
        }
    }
}
