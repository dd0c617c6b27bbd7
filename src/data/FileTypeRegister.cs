/*
 * Registers a file type with the Windows shell in two steps under HKEY_CLASSES_ROOT.
 * RegisterFileType points the extension key at a type name, and UpdateFileTypeRegInfo fills that
 * type key with its description, icon and open command. Both steps get the type name from
 * RelationName, so they match when given the same extension.
 */
using Microsoft.Win32;

namespace DT_171H.data
{
    /// <summary>
    /// 在注册表 HKEY_CLASSES_ROOT 中登记文件类型, 双击文件时用本程序打开
    /// </summary>
    public class FileTypeRegister
    {
        //登记扩展名及其关联的类型名
        public static void RegisterFileType(FileTypeRegInfo regInfo)
        {
            using (RegistryKey fileTypeKey = Registry.ClassesRoot.CreateSubKey(regInfo.ExtendName))
            {
                fileTypeKey.SetValue("", RelationName(regInfo));
            }
        }

        //写入(或更新)类型说明、图标和打开命令
        public static void UpdateFileTypeRegInfo(FileTypeRegInfo regInfo)
        {
            using (RegistryKey relationKey = Registry.ClassesRoot.CreateSubKey(RelationName(regInfo)))
            {
                relationKey.SetValue("", regInfo.Description);
                using (RegistryKey iconKey = relationKey.CreateSubKey("DefaultIcon"))
                {
                    iconKey.SetValue("", regInfo.IcoPath);
                }
                using (RegistryKey commandKey = relationKey.CreateSubKey(@"Shell\Open\Command"))
                {
                    // The program path and "%1" are both quoted, so paths with spaces stay one
                    // argument each; the shell puts the double-clicked file in place of %1.
                    commandKey.SetValue("", "\"" + regInfo.ExePath + "\" \"%1\"");
                }
            }
        }

        private static string RelationName(FileTypeRegInfo regInfo)
        {
            // Example: ".imtr" becomes "IMTR_FileType"; only leading dots are trimmed.
            return regInfo.ExtendName.TrimStart('.').ToUpper() + "_FileType";
        }
    }
}
