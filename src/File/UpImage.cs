/*
 * Uploads an image as the plain upload does, then can stamp a text or image watermark on it and
 * write a resized thumbnail. Up checks the extension and size first. When a watermark is due, it
 * saves the raw upload under an "old_" prefix and lets AddWaterMark redraw it into the final name
 * as JPEG. It then hands that final file to GreateThumb. Settings live in protected fields that
 * ValueChange copies from an ImgValue bag. GIF files skip the watermark step, and errors are
 * recorded with Error.Record and end as false or are swallowed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Web;
using System.Web.UI.HtmlControls;
using System.IO;

namespace DorriNex.File
{
    /// <summary>
    /// 图片水印 缩略图类
    /// </summary>
    public class UpImage:Base
    {
        /// <summary>
        /// Carrier for the settings that ValueChange copies into the matching protected fields; a
        /// null, zero or false member means the current field value is kept.
        /// </summary>
        public class ImgValue
        {
            public bool showWaterMark;
            public bool haveThumb;
            public string waterMarkType;
            public string waterMarkText;
            public string thumbType;                    //控制图片大小方式 HW,W,H,Cut
            public int thumbW;                          //缩略图宽度
            public int thumbH;                          //缩略图高度
            public string thumbPath;                    //缩略图保存路径
            public string waterMarkPosition;            //水印位置
            public string waterMarkImgPath;             //水印图片的virtual相对路径
            public string imgPath;                      //图片上传完后点删除按钮删除的文件
            public int fileSize; 
            public string[] allowExtensions;
            public string filePath;
        }
        protected bool showWaterMark;        //是否显示水印
        protected bool haveThumb;            //是否生成缩略图
        /// <summary>
        /// Any value other than "T" or "I" makes AddWaterMark redraw the picture without a mark.
        /// </summary>
        protected string waterMarkType = "T";       //文字水印为T，图片水印为I

        protected string waterMarkText;             //水印文字
        /// <summary>
        /// An unrecognised mode in GreateThumb keeps the whole source and stretches it to thumbW by
        /// thumbH, just like "HW".
        /// </summary>
        protected string thumbType = "Cut";                  //控制图片大小方式 HW,W,H,Cut
        protected int thumbW;                       //缩略图宽度
        protected int thumbH;                       //缩略图高度
        protected string thumbPath;                 //缩略图保存路径
        protected string imgWaterTextCopyRight;     //加在水印文字后的版权文字，若该水印文字为用户输入的则不加。
        /// <summary>
        /// Accepted values are "TL", "TR", "BR" and "BL"; any other value leaves both coordinates
        /// at 0.
        /// </summary>
        protected string waterMarkPosition;         //水印位置
        protected string waterMarkImgPath;          //水印图片的virtual相对路径
        protected string imgPath;                      //图片上传完后点删除按钮删除的文件                 

        /// <summary>
        /// Copies only the members of i that carry a value: non-null strings and arrays, non-zero
        /// numbers and true flags. Because false and zero are skipped, showWaterMark and haveThumb
        /// can be switched on here but not back off, and passing 0 keeps the old size.
        /// </summary>
        public void ValueChange(ImgValue i)
        {
            if(i.filePath != null)
                this.filePath = i.filePath;
            if(i.fileSize !=0)
                this.fileSize = i.fileSize;
            if(i.allowExtensions != null)
                this.allowExtensions = i.allowExtensions;
            if(i.imgPath != null)
                this.imgPath = i.imgPath;
            if(i.showWaterMark)
                this.showWaterMark = i.showWaterMark;
            if(i.haveThumb)
                this.haveThumb = i.haveThumb;
            if(i.thumbH != 0)
                this.thumbH = i.thumbH;
            if(i.thumbPath != null)
                this.thumbPath = i.thumbPath;
            if(i.thumbType != null)
                this.thumbType = i.thumbType;
            if(i.thumbW != 0)
                this.thumbW = i.thumbW;
            if(i.waterMarkImgPath != null)
                this.waterMarkImgPath = i.waterMarkImgPath;
            if(i.waterMarkPosition != null)
                this.waterMarkPosition = i.waterMarkPosition;
            if(i.waterMarkText != null)
                this.waterMarkText = i.waterMarkText;
            if (i.waterMarkType != null)
                this.waterMarkType = i.waterMarkType;
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="upfile">HtmlInputFile,记得设置ID和Runat="server"的属性</param>
        /// <param name="fileName">文件存放的文件名 ,不带扩展名</param>
        /// <returns>成功或失败</returns>
        public override bool Up(HtmlInputFile upfile, string fileName)
        {
            this.upfile = upfile;
            this.fileName = fileName;
            // Lowercasing lets ".JPG" match ".jpg"; a posted name with no extension gives an empty
            // exName, which matches only an empty entry in the list.
            string exName = Path.GetExtension(upfile.PostedFile.FileName).ToLower();//扩展名

            for (int i = 0; i < allowExtensions.Length; i++)
            {
                if (exName == allowExtensions[i])//扩展名在许可的扩展名数组里
                {
                    // ContentLength is in bytes, so with fileSize 1048576 a file of exactly 1 MB
                    // passes and anything larger fails before anything is written.
                    if (upfile.PostedFile.ContentLength > fileSize) //文件大小大于指定的文件大小
                    {
                        return false;
                    }
                    // Works on a local copy so the GIF exception below affects only this upload
                    // and leaves showWaterMark set for later ones.
                    bool waterMark = showWaterMark;
                    // exName is already lowercased, so ".GIF" is caught as well.
                    if (exName == ".gif")                       //如果是gif图片则不显示水印
                    {
                        waterMark = false;
                    }
                    // Here the field itself gets the extension, because GreateThumb and the
                    // finally block both build their paths from this.fileName.
                    this.fileName = this.fileName + exName; //判断完文件大小后组合文件名
                    try
                    {
                        // A null filePath makes Directory.Exists return false and CreateDirectory
                        // throw, which lands in the catch and returns false.
                        if (!Directory.Exists(this.filePath))
                        {
                            Directory.CreateDirectory(this.filePath);
                        }
                        if (waterMark)
                        {
                            // The raw upload goes to "old_" plus the name in the same folder, e.g.
                            // old_photo.jpg. AddWaterMark reads it and writes the marked copy as
                            // photo.jpg.
                            upfile.PostedFile.SaveAs(Path.Combine(filePath, "old_" + this.fileName));
                            AddWaterMark(Path.Combine(filePath, "old_" + this.fileName), Path.Combine(filePath, this.fileName));
                        }
                        else
                        {
                            upfile.PostedFile.SaveAs(Path.Combine(filePath, this.fileName));//保存文件
                        }
                        // The thumbnail is made from the final file, so it carries the watermark
                        // when one was added, and it uses the same file name under thumbPath.
                        if (haveThumb)  //要生成缩略图，生成
                        {
                            GreateThumb(
                                Path.Combine(filePath, this.fileName),
                                Path.Combine(thumbPath, this.fileName),
                                thumbW,
                                thumbH,
                                this.thumbType
                                );
                        }
                        // Whatever path already holds becomes the prefix; if path is null, string
                        // concatenation treats it as empty and the result is just the file name.
                        this.path = path + this.fileName;//保存相对路径
                        return true;
                    }
                    catch (Exception exc)
                    {
                        Error.Record("图片上传出错", exc.ToString());
                        return false;
                    }
                    finally
                    {
                        // Runs on every exit from the try, successful or not. File.Delete does not
                        // throw when the temporary file is already gone, which is usual because
                        // AddWaterMark deletes it. The ?? keeps a null filePath from making
                        // Path.Combine throw here.
                        System.IO.File.Delete(Path.Combine(filePath ?? "", "old_" + this.fileName));//删除加水印前的图片缓存
                    }
                }
            }
            return false;//扩展名不在许可的扩展名数组里
        }

        /// <summary>
        /// 加水印
        /// </summary>
        /// <param name="oldpath">加水印前的原图</param>
        /// <param name="newpath">加水印后的新图</param>
        public void AddWaterMark(string oldpath, string newpath)
        {
            // Image.FromFile keeps oldpath locked until picture is disposed. An exception here or
            // in the Bitmap constructor happens before the try, so it reaches Up's catch.
            System.Drawing.Image picture = System.Drawing.Image.FromFile(oldpath);
            Bitmap bitmap = new Bitmap(picture.Width,picture.Height);
            try
            {
                Graphics pic = Graphics.FromImage(bitmap);
                // Clearing to white first means transparent areas of the source come out white in
                // the saved JPEG.
                pic.Clear(Color.White);
                pic.SmoothingMode = SmoothingMode.HighQuality;
                pic.InterpolationMode = InterpolationMode.High;
                pic.DrawImage(picture, 0, 0, picture.Width, picture.Height);


                // The field is checked again, so a direct call while showWaterMark is false only
                // copies and re-encodes the image.
                if (showWaterMark)
                {
                    switch (waterMarkType)
                    {
                        case "I":
                            // MapPath treats waterMarkImgPath as a virtual path, so this branch
                            // works only while HttpContext.Current is set.
                            AddWatermarkImage(
                                pic,
                                System.Web.HttpContext.Current.Server.MapPath(waterMarkImgPath),
                                waterMarkPosition,
                                picture.Width,
                                picture.Height
                                );
                            break;
                        case "T":
                            addWaterMarkText(
                                pic,
                                waterMarkText + this.imgWaterTextCopyRight,
                                waterMarkPosition,
                                picture.Width,
                                picture.Height
                                );
                            break;
                    }
                }
                pic.Dispose();
            }
            catch (Exception exc)
            {
                Error.Record("图片添加水印出错", exc.ToString());
                // Disposing the picture releases the lock on oldpath so that the delete just below
                // can succeed.
                picture.Dispose();
                if (System.IO.File.Exists(oldpath))
                {
                    System.IO.File.Delete(oldpath);
                }
            }
            finally
            {
                // Runs after success and after a caught error alike, so newpath is always written,
                // as JPEG whatever its extension, holding whatever the bitmap has at that point.
                bitmap.Save(newpath, ImageFormat.Jpeg);
                bitmap.Dispose();
                picture.Dispose();
                if (System.IO.File.Exists(oldpath))
                {
                    System.IO.File.Delete(oldpath);
                }

            }
        }

        
        /// <summary>
        /// 添加文字水印
        /// </summary>
        /// <param name="picture">图片Graphics</param>
        /// <param name="waterMarkText">水印的文字</param>
        /// <param name="waterMarkPosition">位置</param>
        /// <param name="width">原图宽度</param>
        /// <param name="height">原图高度</param>
        public void addWaterMarkText(Graphics picture, string waterMarkText, string waterMarkPosition, int width, int height)
        {
            try
            {
                // Tries font sizes from largest to smallest and keeps the first whose measured
                // width fits the image. For a 200-pixel-wide image where the text measures 250 at
                // 12, 208 at 10 and 166 at 8, the 8-point font is used. If none fits, the 4-point
                // font from the last pass remains.
                int[] sizes = new int[] { 12, 10, 8, 6, 4 };
                Font crFont = null;

                SizeF crSize = new SizeF();
                int i;
                for (i = 0; i < sizes.Length; i++)
                {
                    // Releases the font from the previous attempt before the next one is made.
                    crFont?.Dispose();
                    crFont = new Font("arial", sizes[i], FontStyle.Bold);
                    crSize = picture.MeasureString(waterMarkText, crFont);
                    // Casting to UInt16 drops the fraction, so a text width of 199.7 against an
                    // image width of 200 compares as 199 < 200 and counts as fitting.
                    if ((UInt16)crSize.Width < (UInt16)width)
                        break;
                }

                float xpos = 0;
                float ypos = 0;

                // With centred alignment xpos is the text's midpoint. For "TL" on a 400-wide image
                // with 100-wide text, xpos = 4 + 50 = 54, so the text spans 4 to 104. ypos is the
                // top edge, 1% down, or for the bottom positions the text height above the 99%
                // line.
                switch (waterMarkPosition)
                {
                    case "TL":
                        xpos = (width * .01f) + (crSize.Width / 2);
                        ypos = height * .01f;
                        break;
                    case "TR":
                        xpos = (width * .99f) - (crSize.Width / 2);
                        ypos = height * .01f;
                        break;
                    case "BR":
                        xpos = (width * .99f) - (crSize.Width / 2);
                        ypos = (height * .99f) - crSize.Height;
                        break;
                    case "BL":
                        xpos = (width * .01f) + (crSize.Width / 2);
                        ypos = (height * .99f) - crSize.Height;
                        break;
                }

                StringFormat StrFormat = new StringFormat();
                StrFormat.Alignment = StringAlignment.Center;
                SolidBrush semiTransBrush2 = new SolidBrush(
                    Color.FromArgb(153, 0, 0, 0));

                // A dark copy offset one pixel right and down is drawn first and the light copy on
                // top, giving a shadow; both use alpha 153 of 255, about 60% opacity.
                picture.DrawString(
                    waterMarkText,
                    crFont,
                    semiTransBrush2,
                    xpos + 1,
                    ypos + 1,
                    StrFormat
                    );

                SolidBrush semiTransBrush = new SolidBrush(
                    Color.FromArgb(153, 255, 255, 255));

                picture.DrawString(
                    waterMarkText,
                    crFont,
                    semiTransBrush,
                    xpos,
                    ypos,
                    StrFormat
                    );
                semiTransBrush2.Dispose();
                semiTransBrush.Dispose();
                crFont.Dispose();
            }
            catch (Exception exc)
            {
                Error.Record("图片添加文字水印出错", exc.ToString());
            }
        }

        /// <summary>
        /// 添加图片水印
        /// </summary>
        /// <param name="picture">图片Graphics</param>
        /// <param name="waterMarkPicPath">水印图片的路径</param>
        /// <param name="waterMarkPosition">水印位置</param>
        /// <param name="width">原图宽度</param>
        /// <param name="height">原图高度</param>
        public void AddWatermarkImage(Graphics picture, string waterMarkPicPath, string waterMarkPosition, int width, int height)
        {
            try
            {
                // A missing or unreadable watermark file throws here; the catch records it and the
                // picture stays unmarked.
                Image watermark = new System.Drawing.Bitmap(waterMarkPicPath);
                ImageAttributes imageAttributes = new ImageAttributes();
                ColorMap colorMap = new ColorMap();
                // The remap table turns pure opaque green pixels of the watermark fully
                // transparent, so that colour acts as a cut-out key.
                colorMap.OldColor = Color.FromArgb(255, 0, 255, 0);
                colorMap.NewColor = Color.FromArgb(0, 0, 0, 0);
                ColorMap[] remapTable = { colorMap };
                imageAttributes.SetRemapTable(remapTable, ColorAdjustType.Bitmap);
                // The matrix keeps red, green and blue unchanged and scales alpha by 0.3, so the
                // watermark is drawn at 30% of its own opacity.
                float[][] colorMatrixElements = {
										new float[] {1.0f,  0.0f,  0.0f,  0.0f, 0.0f},
										new float[] {0.0f,  1.0f,  0.0f,  0.0f,  0.0f},
										new float[] {0.0f,  0.0f,  1.0f,  0.0f, 0.0f},
										new float[] {0.0f,  0.0f,  0.0f,  0.3f, 0.0f},
										new float[] {0.0f,  0.0f,  0.0f,  0.0f, 1.0f}
									};

                ColorMatrix wmColorMatrix = new ColorMatrix(colorMatrixElements);
                imageAttributes.SetColorMatrix(wmColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                int xpos = 0;
                int ypos = 0;

                int WatermarkWidth = 0;
                int WatermarkHeight = 0;
                double WatermarkPicRatio = 1;//水印图片的缩小比例                
                // Keeps the watermark at its own size when the picture is more than four times its
                // width and height; otherwise the limiting side is scaled to a quarter of the
                // picture's side. An exact four-times match on a side fails these strict tests and
                // falls to the last branch.
                if (width > watermark.Width * 4 && height > watermark.Height * 4)
                {
                    WatermarkPicRatio = 1;
                }
                else if (width > watermark.Width * 4 && height < watermark.Height * 4)
                {
                    // height / 4 is integer division before the conversion: an 800x300 picture
                    // with a 100x100 mark gives 75 / 100 = 0.75, so the mark becomes 75x75, and a
                    // height of 301 still gives 75.
                    WatermarkPicRatio = Convert.ToDouble(height / 4) /
                        Convert.ToDouble(watermark.Height);
                }
                else if (width < watermark.Width * 4 && height > watermark.Height * 4)
                {
                    WatermarkPicRatio = Convert.ToDouble(width / 4) /
                        Convert.ToDouble(watermark.Width);
                }
                else
                {
                    // Both sides are too small here, so the cross-product picks the side that
                    // limits. A 300x200 picture with a 100x100 mark gives 30000 > 20000, so the
                    // height rules and the ratio is 50 / 100 = 0.5.
                    if (width * watermark.Height > height * watermark.Width)
                        WatermarkPicRatio = Convert.ToDouble(height / 4) /
                            Convert.ToDouble(watermark.Height);
                    else
                        WatermarkPicRatio = Convert.ToDouble(width / 4) /
                            Convert.ToDouble(watermark.Width);
                }
                // Convert.ToInt32 rounds to the nearest integer rather than truncating.
                WatermarkWidth = Convert.ToInt32((watermark.Width) * WatermarkPicRatio);
                WatermarkHeight = Convert.ToInt32((watermark.Height) * WatermarkPicRatio);
                // Each corner position keeps a 10-pixel margin from the picture's edges.
                switch (waterMarkPosition)
                {
                    case "TL":
                        xpos = 10;
                        ypos = 10;
                        break;
                    case "TR":
                        xpos = width - WatermarkWidth - 10;
                        ypos = 10;
                        break;
                    case "BR":
                        xpos = width - WatermarkWidth - 10;
                        ypos = height - WatermarkHeight - 10;
                        break;
                    case "BL":
                        xpos = 10;
                        ypos = height - WatermarkHeight - 10;
                        break;
                }


                // Draws the whole source watermark into the scaled rectangle, applying both the
                // green colour key and the alpha matrix.
                picture.DrawImage(
                    watermark,
                    new Rectangle(
                        xpos, ypos,
                        WatermarkWidth, WatermarkHeight
                        ),
                        0, 0,
                        watermark.Width, watermark.Height,
                    GraphicsUnit.Pixel,
                    imageAttributes
                );
                watermark.Dispose();
                imageAttributes.Dispose();
            }
            catch (Exception exc)
            {
                Error.Record("图片添加图片水印出错", exc.ToString());
            }
        }

        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="originalImagePath">原图所在的绝对路径</param>
        /// <param name="thumbnailPath">生成的缩略图的绝对路径</param>
        /// <param name="width">生成的缩略图的宽度</param>
        /// <param name="height">生成的缩略图的高度</param>
        /// <param name="Mode">生成的方法 HW：强制改变，W：按照宽度比例缩小，H：按照高度比例缩小，Cut：裁剪</param>
        public void GreateThumb(string originalImagePath, string thumbnailPath, int width, int height, string Mode)
        {
            System.Drawing.Image originalImage = null;
            Image bitmap = null;
            try            
            {
                // The folder created is the thumbPath field, not the folder inside thumbnailPath,
                // so a direct call needs the two to agree.
                if (!Directory.Exists(thumbPath))
                {
                    Directory.CreateDirectory(thumbPath);
                }

                // The source file stays locked until the finally block disposes originalImage.
                originalImage = System.Drawing.Image.FromFile(originalImagePath);

                int towidth = width;
                int toheight = height;
                int x = 0;
                int y = 0;
                int ow = originalImage.Width;
                int oh = originalImage.Height;

                // towidth and toheight give the output size, while x, y, ow and oh pick the source
                // rectangle, which starts as the whole image.
                switch (Mode)
                {
                    case "HW":
                        towidth = width;
                        toheight = height;
                        break;
                    case "W":
                        // Keeps the aspect ratio from the target width, and the height argument is
                        // ignored: a 1200x800 source with width 300 gives 800 * 300 / 1200 = 200.
                        toheight = originalImage.Height * width / originalImage.Width;
                        break;
                    case "H":
                        // Keeps the aspect ratio from the target height: a 1200x800 source with
                        // height 200 gives 1200 * 200 / 800 = 300.
                        towidth = originalImage.Width * height / originalImage.Height;
                        break;
                    case "Cut":
                        // Crops a centred region with the target's aspect ratio, then scales it. A
                        // 1200x800 source for 300x300 has ratio 1.5 > 1, so oh = 800, ow = 800 *
                        // 300 / 300 = 800 and x = (1200 - 800) / 2 = 200.
                        if ((double)originalImage.Width / originalImage.Height > (double)towidth / toheight)
                        {
                            oh = originalImage.Height;
                            ow = originalImage.Height * towidth / toheight;
                            y = 0;
                            x = (originalImage.Width - ow) / 2;
                        }
                        else
                        {
                            ow = originalImage.Width;
                            // For a taller source the full width is kept. For example, 600x900 to
                            // 300x200 gives oh = 600 * 200 / 300 = 400 and y = (900 - 400) / 2 =
                            // 250.
                            oh = originalImage.Width * height / towidth;
                            x = 0;
                            y = (originalImage.Height - oh) / 2;
                        }
                        break;
                    default:
                        ow = originalImage.Width;
                        oh = originalImage.Height;
                        break;
                }
                // A zero target size, such as thumbW left at 0, makes this constructor or the
                // integer divisions above throw; the catch records it and no thumbnail is written.
                bitmap = new System.Drawing.Bitmap(towidth, toheight);

                Graphics g = System.Drawing.Graphics.FromImage(bitmap);

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                // The transparent fill does not survive the JPEG save, since JPEG has no alpha
                // channel.
                g.Clear(System.Drawing.Color.Transparent);

                g.DrawImage(originalImage,
                    new System.Drawing.Rectangle(0, 0, towidth, toheight),
                    new System.Drawing.Rectangle(x, y, ow, oh),
                    System.Drawing.GraphicsUnit.Pixel
                   );
                g.Dispose();
                // Always saved as JPEG, whatever extension thumbnailPath carries.
                bitmap.Save(thumbnailPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            catch (Exception exc)
            {
                Error.Record("图片生成缩略图出错", exc.ToString());
            }
            finally
            {
                originalImage?.Dispose();
                bitmap?.Dispose();
            }
        }
    }
}
