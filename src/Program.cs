/*
 * Renders a command-line message as a QR code bitmap through a native library, with extra space
 * taken from an XML table. Main reads a margin for the version key in args[2] from CBBSizes.xml
 * and configures the library. It then asks the library for its computed image size, adds the
 * margin to both width and height, and saves the image to the path in args[1].
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace QRCode
{
    class Program
    {
        [DllImport("QRCodeWin32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QRSetMessage([MarshalAs(UnmanagedType.LPStr)] string Message);
        [DllImport("QRCodeWin32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QRSetBackColor(ushort red, ushort green, ushort blue);
        [DllImport("QRCodeWin32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QRSetBarColor(ushort red, ushort green, ushort blue);
        [DllImport("QRCodeWin32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QRConfigure(ushort Version, ushort Level, ushort Mask);
        [DllImport("QRCodeWin32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QRAppearance(double ModuleSize, ushort Orientation, ushort BorderStyle);
        [DllImport("QRCodeWin32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QRGetActualSize(bool ScreenIsTarget, ushort TargetHDC, ushort[] ActualWidth, ushort[] ActualHeight);
        [DllImport("QRCodeWin32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QRSetSize(ushort Width, ushort Height);

        [DllImport("QRCodeWin32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int QRSaveAsBMP(string FileName);

        static void Main(string[] args)
        {
            XmlDocument doc = new XmlDocument();
            XmlAttribute qrMargin = null;
            UInt16 iQRMargin = 0; //为兼容QR库，QR码版本大于40时，采用系统默认的留白大小;

            //存储各个版本条码比例相关的xml
            doc.Load(AppDomain.CurrentDomain.BaseDirectory + "CBBSizes.xml");

            // args must hold three entries: the message, the output path and the version key. If
            // no size element matches the key, or it has no qrSize attribute, the margin stays 0.
            XmlNode node = doc.DocumentElement.SelectSingleNode("./size[@version='" + args[2] + "']");
            if (node != null)
            {
                qrMargin = (XmlAttribute)node.SelectSingleNode("./@qrSize");
                if (qrMargin != null)
                {
                    // Convert.ToUInt16 throws if qrSize is not a whole number in 0..65535.
                    iQRMargin = Convert.ToUInt16(qrMargin.Value);
                }
            }

            UInt16 h;   //画布的高度
            UInt16 w;   //画布的宽度
            // These one-element arrays are buffers that QRGetActualSize fills with the computed
            // height and width.
            UInt16[] ah = new UInt16[1];
            UInt16[] aw = new UInt16[1];

            QRSetMessage(args[0]);                      //需要生成的内容
            QRSetBackColor(255, 255, 255);              //背景颜色
            QRSetBarColor(0, 0, 0);                     //条码颜色
            QRConfigure(0, 3, 0);                       //当Version为 0 时所有的 Version 范围内未编码容量最大的会被选中
            //(Version范围是1~40，例如当Version=0时 1~40版的某编码容量最大版本会被采用，当Version=15，则第15版特定范围内的编码容量最大的版本会被采用)
            //第二个参数是纠错级别,0~3分别对应:L M Q H
            //第三个参数是掩模版本,0~8分别对应版本：0~7和自动设置
            QRAppearance(0.05, 1, 0);                    //每个码块的大小
            // This runs after the message, colors, configuration and appearance are set, so the
            // reported size follows from them.
            QRGetActualSize(true, 0, aw, ah);
            //强制转换QR图像为正方形
            h = ah[0];
            w = aw[0];

            // For example, a computed 200x200 with qrSize 20 gives QRSetSize(220, 220). A sum
            // above 65535 wraps around.
            h += iQRMargin;
            w += iQRMargin;

            QRSetSize(w, h);

            // args[1] is passed unchanged as the file name.
            QRSaveAsBMP(args[1]);                       //输出文件,格式为bmp
        }
    }
}
