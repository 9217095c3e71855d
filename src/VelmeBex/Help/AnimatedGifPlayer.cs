/*
 * Decodes a GIF file, draws each frame onto a bitmap the size of the GIF's logical screen, and
 * plays those bitmaps as discrete key frames on the Image's Source property. TryPlay carries a
 * running canvas from frame to frame. Each composed bitmap is the previous canvas with the new
 * frame drawn at its offset, and the frame's disposal code decides which canvas the next frame
 * starts from. Render draws into frozen bitmaps, and Query reads metadata numbers with a fallback.
 * Stop and Dispose only remove the animation.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace VelmeBex.Help
{
    /// <summary>
    /// Plays an animated GIF in a WPF Image: the frames are composed onto the GIF's
    /// logical screen (offsets and disposal) and shown in a looping key-frame animation.
    /// </summary>
    public sealed class AnimatedGifPlayer : IDisposable
    {
        private readonly Image _image;

        public AnimatedGifPlayer(Image image)
        {
            _image = image ?? throw new ArgumentNullException(nameof(image));
        }

        /// <summary>Animates the GIF at the path; false when it is not an animated GIF.</summary>
        public bool TryPlay(string path)
        {
            Stop();
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return false;
            }

            GifBitmapDecoder decoder;
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    // OnLoad decodes every frame while the stream is open, so the frames stay
                    // usable after the using block closes the file.
                    decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                }
            }
            catch (Exception)
            {
                return false;
            }

            if (decoder.Frames.Count < 2)
            {
                return false;
            }

            BitmapSource first = decoder.Frames[0];
            int width = Query(decoder.Metadata, "/logscrdesc/Width", first.PixelWidth);
            int height = Query(decoder.Metadata, "/logscrdesc/Height", first.PixelHeight);
            var screen = new Rect(0, 0, width, height);

            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            TimeSpan time = TimeSpan.Zero;
            BitmapSource canvas = null;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                var metadata = frame.Metadata as BitmapMetadata;
                var area = new Rect(Query(metadata, "/imgdesc/Left", 0), Query(metadata, "/imgdesc/Top", 0), frame.PixelWidth, frame.PixelHeight);
                // GIF delays are in hundredths of a second. A Delay of 5 gives 50 ms, and a
                // missing value gives 10, so 100 ms.
                int delayMs = Query(metadata, "/grctlext/Delay", 10) * 10;
                int disposal = Query(metadata, "/grctlext/Disposal", 0);

                BitmapSource background = canvas;
                BitmapSource composed = Render(width, height, dc =>
                {
                    if (background != null)
                    {
                        dc.DrawImage(background, screen);
                    }

                    dc.DrawImage(frame, area);
                });

                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(composed, KeyTime.FromTimeSpan(time)));
                // A delay of zero falls back to 100 ms. With delays of 0 and 50 ms, the key frames
                // sit at 0 and 100 ms and the total is 150 ms.
                time += TimeSpan.FromMilliseconds(delayMs > 0 ? delayMs : 100);

                // Disposal 3 keeps the earlier canvas, so the next frame is drawn over the
                // background without this frame. Codes other than 2 and 3 keep this frame on the
                // canvas.
                if (disposal == 2)
                {
                    // Restore to background: the frame's area is cleared for the next frame.
                    canvas = Render(width, height, dc =>
                    {
                        if (background != null)
                        {
                            // The clip is the whole screen minus the frame's area, so that area
                            // stays transparent. With no background, the new canvas is fully
                            // empty.
                            dc.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(screen), new RectangleGeometry(area)));
                            dc.DrawImage(background, screen);
                            dc.Pop();
                        }
                    });
                }
                else if (disposal != 3)
                {
                    canvas = composed;
                }
            }

            // The duration is the sum of all delays, so the last frame shows for its own delay
            // before the loop restarts.
            animation.Duration = new Duration(time);
            animation.Freeze();
            _image.BeginAnimation(Image.SourceProperty, animation);
            return true;
        }

        public void Stop()
        {
            _image.BeginAnimation(Image.SourceProperty, null);
        }

        public void Dispose()
        {
            Stop();
        }

        private static BitmapSource Render(int width, int height, Action<DrawingContext> draw)
        {
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                draw(dc);
            }

            // At 96 dpi one device-independent unit is one pixel, so the pixel rectangles drawn by
            // the callers line up with the bitmap.
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        private static int Query(BitmapMetadata metadata, string query, int fallback)
        {
            try
            {
                object value = metadata?.GetQuery(query);
                return value == null ? fallback : Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }
}
