namespace Performance.DtoModels.AppSettings
{
    /// <summary>
    /// 应用配置（配置节 Application）
    /// </summary>
    public class Application
    {
        /// <summary>
        /// 登录过期时间（分钟）
        /// </summary>
        public int ExpirationMinutes { get; set; }
        /// <summary>
        /// 护士长角色类型（sys_role.Type）
        /// </summary>
        public int NurseRole { get; set; }
        /// <summary>
        /// 科主任角色类型（sys_role.Type）
        /// </summary>
        public int DirectorRole { get; set; }
        /// <summary>
        /// 文件存储绝对路径
        /// </summary>
        public string AbsolutePath { get; set; }
        /// <summary>
        /// 文件访问路径
        /// </summary>
        public string HttpPath { get; set; }
    }

    /// <summary>
    /// 接口地址配置（配置节 WebapiUrl）
    /// </summary>
    public class WebapiUrl
    {
        /// <summary>
        /// 医院端数据提取接口地址
        /// </summary>
        public string HttpPost { get; set; }
    }
}
