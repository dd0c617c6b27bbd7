namespace DT_171H.data
{
    /// <summary>
    /// 文件类型注册信息
    /// </summary>
    public class FileTypeRegInfo
    {
        //扩展名, 如 ".IMTR"
        public string ExtendName;
        //打开此类文件的程序
        public string ExePath;
        //文件类型图标
        public string IcoPath;
        //文件类型说明
        public string Description;
    }
}
