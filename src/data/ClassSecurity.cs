/*
 * Encrypts strings with DES to Base64 text and decrypts them back, using one static key shared by
 * both methods. Each call takes the key's first 8 characters as UTF-8 bytes and uses them as both
 * key and IV. Changing Key affects every later call, so text must be decrypted under the key it
 * was encrypted with.
 */
using System;
using System.Text;

using System.Security.Cryptography;
using System.IO;
namespace DT_171H.data
{
    public class ClassSecurity
    {
        /// <summary>
        /// Private so the class is used only through its static members.
        /// </summary>
        private ClassSecurity()
        {

        }

      

        //密钥
        private static String key = "changeme";

        /// <summary>
        /// A key shorter than 8 characters makes Substring throw ArgumentOutOfRangeException.
        /// Non-ASCII characters can yield more than 8 UTF-8 bytes, which DES rejects as a key.
        /// </summary>
        public static String Key
        {
            set
            {
                key = value;
            }

            get
            {
                return key;
            }
        }

        //将字符串加密返回
        //待加密
        public static string DesEncrypt(string encryptString)
        {
            //参数解释，加密算法是对称加密算法，需要提供2个参数，第一个是Key，第二个是偏移量
            //看这个字节表示是为了满足加密的块算法长度要求，必须每个块大小为8字节
            byte[] keyBytes = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            // Under the provider's default CBC mode with PKCS7 padding, a 5-byte input fills one
            // 8-byte block, giving 12 Base64 characters.
            byte[] keyIV = keyBytes;
            //规则是要加密的字符串转为一个字节数组
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);

            //这个类是加密算法类，专门创建加密对象
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            //内存流对象
            MemoryStream mStreamEncipher = new MemoryStream();

            //定义了数据流，用来连接数据源与加密转换，这样就可以进行透明的加密操作
            CryptoStream encStream = new CryptoStream(mStreamEncipher, provider.CreateEncryptor(keyBytes, keyIV), CryptoStreamMode.Write);

            //将要加密的字符串写入数据流【其实是写到那个内存流对象里了，这里你可以看到上面定义的数据流使用的是那个内存流对象】
            encStream.Write(inputByteArray, 0, inputByteArray.Length);

            //只有FlushFinalBlock()方法后才表示加密结束，爰后你可以通过这个内存流对象来得到加密后的数据
            encStream.FlushFinalBlock();
            //最后，通过上面的步骤处理后，内存流里的数据就是加密后的数据，咱还要将它转为字符串，由于内存流对象有
            //ToArray()方法可以将内存流里的数据转为byte[]字节数组，所以这里可以用Convert.ToBase64String来将byte[]数组
            //转为字符串表示
            return Convert.ToBase64String(mStreamEncipher.ToArray());
        }

        /// <summary>
        /// 解密
        /// 将字符串解密返回
        /// </summary>
        /// <param name="decryptString"></param>
        /// <returns></returns>
        public static string DesDecrypt(string decryptString)
        {
            //对加密算法要求提供Key和偏移量2个参数
            byte[] keyBytes = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            // Input that is not Base64 throws FormatException. A wrong key usually fails the
            // padding check in FlushFinalBlock with CryptographicException.
            byte[] keyIV = keyBytes;
            //对要解密的字符串进行Base64解码成为字节数组
            byte[] inputByteArray = Convert.FromBase64String(decryptString);

            //创建相应的算法对象
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            //创建相应的内存流对象
            MemoryStream mStreamEncipher = new MemoryStream();

            //定义加密流
            CryptoStream encStream = new CryptoStream(mStreamEncipher, provider.CreateDecryptor(keyBytes, keyIV), CryptoStreamMode.Write);

            //将被解密的字符串写入加密流
            //数据流操作
            encStream.Write(inputByteArray, 0, inputByteArray.Length);

            //只有FlushFinalBlock()方法后才表示加密结束，
            encStream.FlushFinalBlock();

            //将加密后执行ToArray（）方法得到字符串
            //转换编码方式
            return Encoding.UTF8.GetString(mStreamEncipher.ToArray());
        }
   
    }
}
