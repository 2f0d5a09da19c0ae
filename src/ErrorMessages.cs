/*
 * Holds the installer's Vietnamese user-facing text as static fields of one class. This covers
 * validation and permission messages, wizard step titles, progress and trace texts, the parts of
 * the service's remoting address, shortcut names and icons, and two ordered lists of install and
 * update steps. The fields are set once by static initialisation and carry no behaviour. The only
 * logic is in the two methods at the end, which build a message by plain concatenation around a
 * value the caller passes in.
 */
using System.Runtime.CompilerServices;

namespace InstallWindowsService
{
    /// <summary>
    /// The class is not static but has no instance members, so every member is read through the
    /// class name, e.g. ErrorMessages.noPathSelected.
    /// </summary>
    class ErrorMessages
    {
        public static readonly string noPathSelected = "Chưa chọn thư mục cài đặt phần mềm!";
        public static readonly string noScopeSelected = "Chưa chỉ định cơ sở nhân viên sẽ thay đổi mượt khẩu!";
        /// <summary>
        /// This message and adRights below end with a question, so they read as yes/no
        /// confirmations rather than plain errors; the \n puts the question on its own line.
        /// </summary>
        public static readonly string fileSystemRights = "Tài khoản đăng nhập không có quyền đảm bảo quyền truy cập và ghi vào ổ đĩa để lưu trữ!\nXác nhận quyền này?";        
        public static readonly string adRights = "Tài khoản đăng nhập không đủ quyền để yêu cầu và thay đổi mật khẩu cho người dùng!\nXác nhận quyền này?";
        /// <summary>
        /// Lists three allowed choices: changing one's own password, changing passwords of accounts
        /// in a group, or both.
        /// </summary>
        public static readonly string noFunctionalModeSelected = "Chưa chỉ định chức năng: cho phép thay đổi mật khẩu của bản thân hoặc cho phép thay đổi mật khẩu tài khoản trong nhóm hoặc cả hai!";
        public static readonly string authenticationFails = "Xác thực tài khoản không hợp lệ hoặc tài khoản không đủ quyền truy cập và thay đổi mật khẩu tài khoản được chỉ định!";
        public static readonly string serviceDescription = "Cung cấp dịch vụ cho phép thay đổi mật khẩu của bản thân hoặc tài khoản trong nhóm trong quản trị Active Directory và Windows.";        
        public static readonly string installedSuccessfully = "Cập nhật dịch vụ thành công!";
        public static readonly string noGroupSelected = "Chưa chỉ định nhóm nhân viên chỉ thay đổi mượt khẩu!";
        /// <summary>
        /// Ends with a question mark and asks for the ElreVan folder that holds the
        /// UserPasswordSelfServiceCommon library, so that files can be copied from it.
        /// </summary>
        public static readonly string elrevanPath = "Vui lòng chỉ định đường dẫn đến thư mục ElreVan chứa thư viện UserPasswordSelfServiceCommon để sao chép tập tin?";        
        public static readonly string noProgramDirectory = "Vui lòng chọn thư mục cài đặt trước khi hiển thị tùy chọn!";        
        /// <summary>
        /// Has the same text as installService below, but the two are separate fields, so editing
        /// one leaves the other unchanged.
        /// </summary>
        public static readonly string installationProgress="Cài đặt dịch vụ";
        public static readonly string prepareToInstall = "Chuẩn bị cài đặt dịch vụ";
        public static readonly string copyFiles = "Sao chép tập tin";
        public static readonly string startService = "Khởi động dịch vụ";
        public static readonly string savingSettings = "Lưu thiết lập dịch vụ";
        public static readonly string noDataStorePath = "Chưa chỉ định đường dẫn tập tin XML lưu trữ dữ liệu!";
        public static readonly string serverSettingsNotCreated = "Không tạo được tập tin thiết lập máy chủ!";
        // Wizard step titles.
        public static readonly string selectElreVanTools = "Chọn chức năng cài đặt";
        public static readonly string selectPermissionPath = "Chọn thư mục cài đặt";
        public static readonly string selectScope = "Chọn cơ sở nhân viên";
        public static readonly string selectDataStore = "Chọn nơi lưu trữ dữ liệu";
        public static readonly string selectSLAccount = "Chọn tài khoản đăng nhập dịch vụ";
        public static readonly string serviceUserLoginName = "Tài khoản đăng nhập dịch vụ";
        public static readonly string selectGroup = "Chọn nhóm nhân viên";
        public static readonly string installElreVan = "Cài đặt dịch vụ ElreVan";
        // Progress texts of the install and its rollback.
        public static readonly string creatingFolder = "Tạo thư mục lưu trữ tập tin cài đặt";
        public static readonly string createUser = "Tạo tài khoản đăng nhập dịch vụ";
        public static readonly string settingUserPermission = "Thiết lập quyền cho tài khoản đăng nhập dịch vụ";
        public static readonly string createDataStore = "Tạo nơi lưu trữ dữ liệu";
        public static readonly string copyTaskData = "Lưu thiết lập nơi lưu trữ dữ liệu";
        public static readonly string installService = "Cài đặt dịch vụ";
        public static readonly string startingService = "Đang khởi động dịch vụ";
        public static readonly string createShortcut = "Tạo lối tắt";
        public static readonly string installComplete = "Hoàn tất cài đặt";
        public static readonly string revertingBack = "Đang hoàn tác cài đặt";
        public static readonly string changesReverted = "Đã hoàn tác các thay đổi!";
        public static readonly string deletingUser = "Xóa tài khoản đã tạo";
        public static readonly string deletingCopiedFiles = "Xóa tập tin đã sao chép";
        public static readonly string removingService = "Gỡ bỏ dịch vụ";
        // Trace texts.
        public static readonly string installPathElement = "Đã ghi đường dẫn cài đặt: {0}";
        public static readonly string permissionIssueUser = "Không tạo được tài khoản hoặc thiết lập quyền";
        public static readonly string permissionInesserviceAccount = "Đã thiết lập quyền cho tài khoản dịch vụ";
        public static readonly string unableToChangePermissionServiceAccount = "Không thiết lập được quyền cho tài khoản dịch vụ";
        public static readonly string tryingCreateXmlFile = "Đang tạo tập tin thiết lập máy chủ";
        public static readonly string dataBaseXmlFileCreated = "Đã tạo tập tin thiết lập máy chủ";
        public static readonly string dataSettingsFileCreated = "Đã tạo tập tin thiết lập lưu trữ: {0}";
        public static readonly string windowsServiceInstalled = "Đã cài đặt dịch vụ";
        public static readonly string serviceStarted = "Đã khởi động dịch vụ";
        public static readonly string serviceRunning = "Dịch vụ đang chạy";
        public static readonly string registeringManager = "Đăng ký nhóm quản lý với dịch vụ";
        public static readonly string shortcutCreated = "Đã tạo lối tắt";
        public static readonly string serviceInstallationFailed = "Cài đặt dịch vụ thất bại";
        public static readonly string inCorrectCredantials = "Tài khoản hoặc mật khẩu không đúng";
        public static readonly string unableToCopyFiles = "Không sao chép được tập tin cài đặt";
        public static readonly string userNameNotUnique = "Tên tài khoản đã tồn tại";
        // Remoting address of the service: prefix + machine name + port and object name.
        public static readonly string httpLocalHost = "http://";
        /// <summary>
        /// Starts with a colon so it can follow a host name directly, and it holds both the port
        /// and the object name, so changing this one string moves both.
        /// </summary>
        public static readonly string portNameForService = ":8765/UserManagement.rem";
        // Start menu shortcuts.
        public static readonly string appNameElrevanPwd = "ElreVan Password Reset Suite";
        /// <summary>
        /// Despite the Title in its name, it holds a slash-prefixed switch, not display text.
        /// </summary>
        public static readonly string uninstallWindowsSvcTitle = "/uninstall";
        public static readonly string icoUninstallWindowsSvc = "Uninstall.ico";
        public static readonly string icoEditWindowsSvc = "Edit.ico";
        /// <summary>
        /// Seven entries in order, from authenticating the operating account to starting the
        /// service. Unlike the strings above, this array field is not readonly, so both the
        /// reference and its elements can be replaced at run time.
        /// </summary>
        public static string[] WindowsServiceInstallSteps = { "Xác thực tài khoản điều hành", 
                                                      "Thiết lập lịch sao lưu SQLEXPRESS bằng WindowsTask", 
                                                      "Tạo thư mục lưu trữ tập tin cài đặt", 
                                                      "Sao chép tập tin cài đặt", 
                                                      "Cài đặt dịch vụ", 
                                                      "Thiết lập dịch vụ",
                                                      "Khởi động dịch vụ"
                                                     };

        /// <summary>
        /// Six entries: stopping the service comes first, and the folder-creation and
        /// service-configuration steps of the install list are absent, while the shared entries
        /// keep the same relative order.
        /// </summary>
        public static string[] WindowsServiceUpdateSteps = { "Dừng hoạt động dịch vụ",
                                                      "Xác thực tài khoản điều hành", 
                                                      "Thiết lập lịch sao lưu SQLEXPRESS bằng WindowsTask", 
                                                      "Sao chép tập tin cài đặt", 
                                                      "Cài đặt dịch vụ", 
                                                      "Khởi động dịch vụ"
                                                       
                                                     };

        /// <summary>
        /// NoInlining stops the JIT from inlining this method, so it stays its own frame in stack
        /// traces.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public static string bindFailed(string detail)
        {
            // A null detail concatenates as an empty string, which leaves only the fixed sentence
            // with its trailing space.
            return "Cài đặt dịch vụ thất bại! " + detail;
        }

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public static string AlreadyExistedUser(string userName)
        {
            // The name sits between the label and a newline, e.g. "nva" yields the label and nva
            // on one line and the message on the next; a null name leaves the label followed
            // directly by the newline.
            return "Tài khoản: " + userName + "\n Đã tồn tại trong xây dựng nghiệp vụ rồi chọn chức năng khác!";
        }
    }
}
