/*
 * Plays a looping tone at a frequency picked on a slider while the user toggles it by tapping a
 * whistle image. The constructor sizes the shared GameArea from the screen and divides its layout
 * numbers by VGAMultiplier, and LoadImages pre-renders the background, three whistle frames and
 * the exit button over it. A tap inside WhistleArea runs StartSound or StopSound. StartSound
 * rebuilds the audio clip through CreateSound only when the slider has set FrequencyChanged. While
 * sound plays, a 15 ms timer invalidates the whistle region, and OnPaint composes each frame into
 * a full-screen back buffer and advances the whistle frame. OnResize swaps in a "not supported"
 * card and hides the controls for 90 and 270 degree orientations.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using CustomControls;

namespace Dog_Whistle
{
    /// <summary>
    /// Borderless full-screen form. GameArea and VGAMultiplier are static, so every instance shares
    /// them and a later constructor overwrites them.
    /// </summary>
    public class GameForm : Form
    {
        /// <summary>
        /// Full-screen back buffer that OnPaint composes into before one blit. PrepareBackBuffer
        /// creates it lazily and replaces it when the screen size changes.
        /// </summary>
        Bitmap myBackBuffer = null;
        Graphics myBackBufferGraphics = null;

        /// <summary>
        /// Whistle animation frames. LoadImages fills indices 0 to 2 and OnPaint cycles through the
        /// same three.
        /// </summary>
        private Bitmap[] bmpWhistle = new Bitmap[4];
        private Bitmap background;
        /// <summary>
        /// The background scaled to GameArea. background is assigned this same object, not a copy,
        /// so disposing either one disposes both.
        /// </summary>
        private Bitmap orig_background;
        private Bitmap btnExit;
        private Bitmap btnExitDown;
        private Bitmap blankImage;
        /// <summary>
        /// Starts true so the first StartSound builds a clip. The slider handler sets it and
        /// CreateSound clears it.
        /// </summary>
        private bool FrequencyChanged = true;
        /// <summary>
        /// Screen rectangle used for layout. When the form is wider than tall, the screen's width
        /// and height are swapped into it.
        /// </summary>
        public static Rectangle GameArea;
        /// <summary>
        /// Divisor for layout constants written for a 480-pixel-wide area. It is 1 only when
        /// GameArea is exactly 480 wide and 2 otherwise. Because it is static, once set to 1 it
        /// stays 1.
        /// </summary>
        public static int VGAMultiplier = 2;
        public static int RotateAngle = 0;

        #region Animate Image
        /// <summary>
        /// True between StartSound and StopSound. It decides whether a tap starts or stops the
        /// sound and whether OnPaint advances the whistle frame.
        /// </summary>
        bool SoundPlaying;
        /// <summary>
        /// Holds the clip built by CreateSound, which the SoundPlayer reads. It is replaced
        /// whenever the frequency changes.
        /// </summary>
        private System.IO.MemoryStream stream = null;
        System.Media.SoundPlayer AudioPlayer = null;
        /// <summary>
        /// Tone in Hz, copied from mSlider.Value in the constructor and in the slider handler.
        /// </summary>
        float Frequency = 8000.0f;

        CustomControls.ImageButton mExitBtn;

        #endregion
        /// <summary>
        /// Enabled only while sound plays. Each tick just invalidates the whistle rectangle, and
        /// the repaint it causes advances the animation.
        /// </summary>
        System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer() { Interval = 15 };
        /// <summary>
        /// Current frame index, always 0, 1 or 2.
        /// </summary>
        int bmpWhistleCount = 0;
        private Bitmap NotSupported;
        /// <summary>
        /// Set by OnResize for 90 and 270 degree orientations. OnPaint then draws only the
        /// NotSupported card.
        /// </summary>
        private bool mNotSupported = false;
        private System.ComponentModel.IContainer components;
        Slider mSlider;

        /// <summary>
        /// Fifteen overlapping squares forming a diagonal band over the whistle. A tap counts if it
        /// falls in any of them.
        /// </summary>
        private Rectangle[] WhistleArea =
            new Rectangle[15];

        private Font mFreqFont = new Font("Arial", 12, FontStyle.Regular);
        private Font mBigFont = new Font("Arial", 15, FontStyle.Bold);
        private Font mFont = new Font("Arial", 10, FontStyle.Regular);
        private SolidBrush mBrush = new SolidBrush(Color.White);
        /// <summary>
        /// Scratch size reused by the MeasureString calls in OnPaint.
        /// </summary>
        private SizeF mSize = new SizeF();
        /// <summary>
        /// InitializeComponent must run first because it creates mSlider, which LoadImages, the
        /// constructor and the paint code all read. GameArea and VGAMultiplier must be set before
        /// the exit button and LoadImages, which size and place things from them.
        /// </summary>
        public GameForm()
        {
            InitializeComponent();

            if (this.Width > this.Height)
            {
                GameArea = new Rectangle(0, 0, Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);
            }
            else 
            {
                GameArea = new Rectangle(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            }

            // Only an exact width of 480 selects 1. A 240-wide area keeps 2, halving every layout
            // constant.
            if (GameArea.Width == 480)
            {
                VGAMultiplier = 1;
            }
            
            mExitBtn = new CustomControls.ImageButton();
            mExitBtn.Click+=new EventHandler(mExitBtn_Click);
            // Example: GameArea width 240 and multiplier 2 give a 36x36 button at x = 240 - 36 =
            // 204, the top-right corner.
            mExitBtn.Size = new Size(72 / VGAMultiplier, 72 / VGAMultiplier);
            mExitBtn.Location = new Point(GameArea.Width - 72 / VGAMultiplier, 0);

            this.Controls.Add(mExitBtn);

            WindowState = FormWindowState.Maximized;

            // Reads mExitBtn's bounds to cut the matching background strip, so the button must
            // already be sized and placed.
            LoadImages();

            mTimer.Tick += new EventHandler(mTimer_Tick);

            // These hit rectangles step diagonally in 20-pixel x and 15-pixel y increments and
            // grow by 2 pixels each. Like the whistle, they are then divided by VGAMultiplier.
            WhistleArea[0] = new Rectangle(60, 485, 42, 42);
            WhistleArea[1] = new Rectangle(80, 470, 44, 44);
            WhistleArea[2] = new Rectangle(100, 455, 46, 46);
            WhistleArea[3] = new Rectangle(120, 440, 48, 48);
            WhistleArea[4] = new Rectangle(140, 425, 50, 50);
            WhistleArea[5] = new Rectangle(160, 410, 52, 52);
            WhistleArea[6] = new Rectangle(180, 395, 54, 54);
            WhistleArea[7] = new Rectangle(200, 380, 56, 56);
            WhistleArea[8] = new Rectangle(220, 365, 58, 58);
            WhistleArea[9] = new Rectangle(240, 350, 60, 60);
            WhistleArea[10] = new Rectangle(260, 335, 62, 62);
            WhistleArea[11] = new Rectangle(280, 320, 64, 64);
            WhistleArea[12] = new Rectangle(300, 305, 66, 66);
            WhistleArea[13] = new Rectangle(320, 290, 68, 68);
            WhistleArea[14] = new Rectangle(340, 275, 70, 70);
            // Scales each square with integer division. Example with multiplier 2: (60, 485, 42,
            // 42) becomes (30, 242, 21, 21), since 485 / 2 truncates to 242.
            for (int i = 0; i < WhistleArea.Length; i++)
            {
                WhistleArea[i] = new Rectangle(WhistleArea[i].X / VGAMultiplier, WhistleArea[i].Y / VGAMultiplier,
                    WhistleArea[i].Width / VGAMultiplier, WhistleArea[i].Height / VGAMultiplier);
            }

            // Syncs the tone with the slider's starting value.
            Frequency = mSlider.Value;
            blankImage = new Bitmap(GameArea.Width, GameArea.Height);
        }

        /// <summary>
        /// Repaints only the whistle region, using the same centering formula as OnPaint and
        /// LoadImages. Example: a 480x640 area, multiplier 1, a 380x266 frame and a slider bottom
        /// of 80 give x = (480 - 380) / 2 = 50 and y = 80 + (640 - 80 - 266) / 2 = 227.
        /// </summary>
        void mTimer_Tick(object sender, EventArgs e)
        {
            Invalidate(new Rectangle((GameArea.Width - bmpWhistle[0].Width) / 2,
                mSlider.Bottom + (GameArea.Height - mSlider.Bottom - bmpWhistle[0].Height ) / 2,
                bmpWhistle[0].Width, bmpWhistle[0].Height));
        }

        /// <summary>
        /// Writes a fresh clip into a new MemoryStream for the current Frequency. It returns at
        /// once when the frequency is unchanged, so StartSound keeps using the old stream.
        /// </summary>
        private void CreateSound()
        {
            if (!FrequencyChanged) return;

            // Disposes the previous clip's stream. StartSound has already stopped and disposed the
            // player that read it.
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            stream = new System.IO.MemoryStream();

            // The composer writes the clip into stream, and the using block ends it before
            // StartSound rewinds and plays it.
            using (var composer = new SongWriter(stream, 300, 10000, false))
            {
                int pattern = 0;
                switch (pattern)
                {
                    // pattern is 0, so this case runs: one note at Frequency for a duration of 1,
                    // then a 0.5 rest. PlayLooping repeats the pair.
                    case 0:
                        composer.AddNote(Frequency, 1);
                        composer.AddRest(.5);
                        break;
                    case 1:
                        composer.AddRest(.5);
                        composer.AddNote(Frequency, .5);
                        composer.AddRest(.5);
                        composer.AddNote(Frequency, .5);
                        break;
                    case 2:
                        composer.AddRest(1);
                        composer.AddNote(Frequency, 1);
                        composer.AddRest(1);
                        composer.AddNote(Frequency, 1);
                        break;
                    case 3:
                        composer.AddRest(1);
                        composer.AddNote(Frequency, .5);
                        composer.AddRest(1);
                        composer.AddNote(Frequency, .5);
                        break;
                    case 4:
                        composer.AddNote(Frequency, .5);
                        composer.AddNote(Frequency+1000, .5);
                        break;
                    case 5:
                        composer.AddNote(Frequency, 1);
                        composer.AddNote(Frequency+1000, 1);
                        break;
                    case 6:
                        composer.AddNote(Frequency, 1.5);
                        composer.AddNote(Frequency+1000, 1.5);
                        break;
                    case 7:
                        composer.AddNote(Frequency, .5);
                        composer.AddNote(Frequency + 2500, .5);
                        break;
                    case 8:
                        composer.AddNote(Frequency, 1);
                        composer.AddNote(Frequency + 2500, 1);
                        break;
                    case 9:
                        composer.AddNote(Frequency, 1.5);
                        composer.AddNote(Frequency + 2500, 1.5);
                        break;
                    case 10:
                        composer.AddNote(Frequency, .5);
                        composer.AddNote(Frequency + 500, .5);
                        break;
                    case 11:
                        composer.AddNote(Frequency, 1);
                        composer.AddNote(Frequency + 500, 1);
                        break;
                    case 12:
                        composer.AddNote(Frequency, 1.5);
                        composer.AddNote(Frequency + 500, 1.5);
                        break;

                }               
            }
            // Cleared only after a successful write. If the composer throws, the flag stays set
            // and the next start tries again.
            FrequencyChanged = false;
        }

        /// <summary>
        /// Disposes any earlier bitmaps, then decodes embedded PNGs through the imaging factory. It
        /// builds the scaled background, three whistle frames and the exit button's up and down
        /// images. Each frame is drawn over a copy of the background underneath it, so the opaque
        /// bitmaps blend in when OnPaint draws them.
        /// </summary>
        private void LoadImages()
        {
            if (background != null)
            {
                background.Dispose();
            }

            if (orig_background != null)
            {
                orig_background.Dispose();
            }

            if (btnExit != null)
            {
                btnExit.Dispose();
            }

            if (btnExitDown != null)
            {
                btnExitDown.Dispose();
            }

            Bitmap bmpFormBackground = new Bitmap(GameArea.Width, GameArea.Height);

            IImage pimgWhistle = null;

            //About Button
            IImage pimgAbout = null;
            IImage pimgAboutDown = null;

            //Menu Button
            IImage pimgMenu = null;
            IImage pimgMenuDown = null;

            //Close Button
            IImage pimgClose = null;
            IImage pimgCloseDown = null;

            IImagingFactory factory = new ImagingFactory();

            // Each image follows the same steps: copy the manifest resource into a MemoryStream,
            // then pass its buffer to CreateImageFromBuffer. GetBuffer returns the stream's
            // internal array, which can be longer than the data, so s.Length gives the real byte
            // count.
            System.IO.MemoryStream s = new System.IO.MemoryStream();
            System.Reflection.Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("Dog_Whistle.Images.Whistle.png").CopyTo(s);
            Byte[] bmpBuffer = s.GetBuffer();
            uint bmpLength = (uint)s.Length;      
            //Whistle image
            factory.CreateImageFromBuffer(bmpBuffer, bmpLength, BufferDisposalFlag.BufferDisposalFlagNone, out pimgWhistle);
               
            //About Image
            s = new System.IO.MemoryStream();
            System.Reflection.Assembly.GetExecutingAssembly().
                GetManifestResourceStream("Dog_Whistle.Images.btnAbout.png").CopyTo(s);
            bmpBuffer = s.GetBuffer();
            bmpLength = (uint)s.Length;
            factory.CreateImageFromBuffer(bmpBuffer, bmpLength, BufferDisposalFlag.BufferDisposalFlagNone, out pimgAbout);

			//About Image Down
            s = new System.IO.MemoryStream();
            System.Reflection.Assembly.GetExecutingAssembly().
                GetManifestResourceStream("Dog_Whistle.Images.btnAbout_Down.png").CopyTo(s);
            bmpBuffer = s.GetBuffer();
            bmpLength = (uint)s.Length;
            factory.CreateImageFromBuffer(bmpBuffer, bmpLength, BufferDisposalFlag.BufferDisposalFlagNone, out pimgAboutDown);

			//Close Image
            s = new System.IO.MemoryStream();
            System.Reflection.Assembly.GetExecutingAssembly().
                GetManifestResourceStream("Dog_Whistle.Images.btnClose.png").CopyTo(s);
            bmpBuffer = s.GetBuffer();
            bmpLength = (uint)s.Length;
            factory.CreateImageFromBuffer(bmpBuffer, bmpLength, BufferDisposalFlag.BufferDisposalFlagNone, out pimgClose);

			//Close Image down
            s = new System.IO.MemoryStream();
            System.Reflection.Assembly.GetExecutingAssembly().
               GetManifestResourceStream("Dog_Whistle.Images.btnClose_Down.png").CopyTo(s);
            bmpBuffer = s.GetBuffer();
            bmpLength = (uint)s.Length;
            factory.CreateImageFromBuffer(bmpBuffer, bmpLength, BufferDisposalFlag.BufferDisposalFlagNone, out pimgCloseDown);

			//Menu Image
            s = new System.IO.MemoryStream();
            System.Reflection.Assembly.GetExecutingAssembly().
                GetManifestResourceStream("Dog_Whistle.Images.btnMenu.png").CopyTo(s);
            bmpBuffer = s.GetBuffer();
            bmpLength = (uint)s.Length;
            factory.CreateImageFromBuffer(bmpBuffer, bmpLength, BufferDisposalFlag.BufferDisposalFlagNone, out pimgMenu);

			//Menu Image Down
            s = new System.IO.MemoryStream();
            System.Reflection.Assembly.GetExecutingAssembly().
               GetManifestResourceStream("Dog_Whistle.Images.btnMenu_Down.png").CopyTo(s);
            bmpBuffer = s.GetBuffer();
            bmpLength = (uint)s.Length;
            factory.CreateImageFromBuffer(bmpBuffer, bmpLength, BufferDisposalFlag.BufferDisposalFlagNone, out pimgMenuDown);

            factory = null;

            // Stretches the Background resource over a black GameArea-sized bitmap.
            using (Graphics g = Graphics.FromImage(bmpFormBackground))
            {
                g.Clear(Color.Black);
                Bitmap bmp = global::Dog_Whistle.Properties.Resources.Background;
                g.DrawImage(bmp, new Rectangle(0, 0, GameArea.Width, GameArea.Height), 
                    new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                // Copies the composed bitmap. background then points at that copy, and the slider
                // and button images are cut from it.
                orig_background = new Bitmap(bmpFormBackground);
                background = orig_background;
            }

            // Builds frames 0 to 2 at 380x266 divided by VGAMultiplier, so 190x133 when the
            // multiplier is 2. The frames differ only in the whistle's offset: 0, then -5, then +5
            // pixels. Cycling them makes the whistle jiggle.
            for (int i = 0; i < 3; i++)
            {
                bmpWhistle[i] = new Bitmap(380 / VGAMultiplier, 266 / VGAMultiplier, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                using (Graphics g = Graphics.FromImage(bmpWhistle[i]))
                {
                    // Copies the background region where the frame will appear on screen into the
                    // frame at (0, 0), so its edges match the surroundings.
                    g.DrawImage(background, 0, 0,
                        new Rectangle((GameArea.Width - bmpWhistle[i].Width)/2, 
                            mSlider.Bottom + (GameArea.Height - mSlider.Bottom - bmpWhistle[i].Height) / 2, 
                            bmpWhistle[i].Width, bmpWhistle[i].Height),
                        GraphicsUnit.Pixel);

                    // IImage.Draw needs a device context. ReleaseHdc must run before g is used for
                    // GDI+ drawing again.
                    IntPtr hdc = g.GetHdc();
                    Rectangle rect = new Rectangle();
                    switch (i)
                    {
                        case(0):
                            {
                                rect = new Rectangle(0, 0, bmpWhistle[i].Width, bmpWhistle[i].Height);
                            }break;
                        case(1):
                            {
                                rect = new Rectangle(-5, -5, bmpWhistle[i].Width, bmpWhistle[i].Height);
                            }break;
                        case(2):
                            {
                                rect = new Rectangle(5, 5, bmpWhistle[i].Width, bmpWhistle[i].Height);
                            }break;
                    }
                    pimgWhistle.Draw(hdc, ref rect, IntPtr.Zero);

                    g.ReleaseHdc(hdc);
                }

                
            }

            // Both button images start from the background under the button's rectangle, then the
            // close image or its pressed version is drawn on top.
            btnExit = new Bitmap(mExitBtn.Width, mExitBtn.Height);
            using (Graphics g = Graphics.FromImage(btnExit))
            {

                try
                {
                    g.DrawImage(background, 0, 0, new Rectangle(mExitBtn.Left, mExitBtn.Top,
                        mExitBtn.Width, mExitBtn.Height), GraphicsUnit.Pixel);

                    IntPtr hdc = g.GetHdc();
                    Rectangle rect = new Rectangle(0, 0, mExitBtn.Width, mExitBtn.Height);
                    pimgClose.Draw(hdc, ref rect, IntPtr.Zero);
                    g.ReleaseHdc(hdc);
                    g.Dispose();
                }
                finally
                {
                    if (g != null)
                    {
                        g.Dispose();
                    }
                }

                btnExitDown = new Bitmap(mExitBtn.Width, mExitBtn.Height);
                using (Graphics h = Graphics.FromImage(btnExitDown))
                {
                    try
                    {
                        h.DrawImage(background, 0, 0, new Rectangle(mExitBtn.Left, mExitBtn.Top,
                            mExitBtn.Width, mExitBtn.Height), GraphicsUnit.Pixel);

                        IntPtr hdc = h.GetHdc();
                        Rectangle rect = new Rectangle(0, 0, mExitBtn.Width, mExitBtn.Height);
                        pimgCloseDown.Draw(hdc, ref rect, IntPtr.Zero);
                        h.ReleaseHdc(hdc);
                        h.Dispose();
                    }
                    finally
                    {
                        if (h != null)
                        {
                            h.Dispose();
                        }
                    }

                    // Assigns the same orig_background object again, so the slider and OnPaint use
                    // the scaled background.
                    background = orig_background;

                    // The ImageButton shows these bitmaps for its released and pressed states, and
                    // the slider receives the background as ParentBackground.
                    mExitBtn.UpImage = btnExit;
                    mExitBtn.DownImage = btnExitDown;
                    
                        mSlider.ParentBackground = background;
                    
                    // Forces a collection after the temporary streams, buffers and decoded images
                    // above go out of use.
                    GC.Collect();

                }

            }

            

        }

        /// <summary>
        /// Disposes the form and its controls, then ends the message loop.
        /// </summary>
        private void mExitBtn_Click(object sender, EventArgs e)
        {
            this.Dispose();
            Application.Exit();
        }

        /// <summary>
        /// If the frequency changed, it tears down the old player and builds a new clip and player.
        /// Then, if nothing is playing, it starts looping playback and the animation timer. With an
        /// unchanged frequency, a restart replays the existing clip.
        /// </summary>
        private void StartSound()
        {
            if (AudioPlayer != null && FrequencyChanged)
            {
                AudioPlayer.Stop();
                AudioPlayer.Dispose();
                AudioPlayer = null;
                SoundPlaying = false;
            }

            if (FrequencyChanged)
            {
                CreateSound();
                // Writing leaves the stream at the end of the clip, so it is rewound before the
                // player reads it.
                stream.Position = 0;
                AudioPlayer = new System.Media.SoundPlayer(stream);
                SoundPlaying = false;
            }

            if (!SoundPlaying)
            {
                SoundPlaying = true;
                AudioPlayer.PlayLooping();
                mTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Stops playback and animation. The frame index is kept, so the whistle stays on whichever
        /// frame was last shown.
        /// </summary>
        private void StopSound()
        {
            if (AudioPlayer != null)
            {
                AudioPlayer.Stop();
            }
            SoundPlaying = false;
            mTimer.Enabled = false;
        }

        /// <summary>
        /// Disposes the buffer and its Graphics and nulls both, so PrepareBackBuffer sees null and
        /// rebuilds them.
        /// </summary>
        private void DisposeBackBuffer()
        {
            if (myBackBuffer != null)
            {
                myBackBuffer.Dispose();
                myBackBuffer = null;
            }
            if (myBackBufferGraphics != null)
            {
                myBackBufferGraphics.Dispose();
                myBackBufferGraphics = null;
            }
        }

        /// <summary>
        /// Rebuilds the buffer when it is missing or no longer matches the screen, for example
        /// after a rotation swaps width and height.
        /// </summary>
        private void PrepareBackBuffer()
        {
            if (myBackBuffer == null || myBackBuffer.Width != Screen.PrimaryScreen.Bounds.Width
                || myBackBuffer.Height != Screen.PrimaryScreen.Bounds.Height)
            {
                DisposeBackBuffer();
                // The buffer is 24-bit RGB and sized to the whole screen, not GameArea.
                myBackBuffer = new Bitmap(Screen.PrimaryScreen.Bounds.Width,
                    Screen.PrimaryScreen.Bounds.Height,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                myBackBufferGraphics = Graphics.FromImage(myBackBuffer);
            }
        }

        /// <summary>
        /// Skips painting until LoadImages has set background. In the not-supported branch it uses
        /// myBackBufferGraphics without PrepareBackBuffer. That relies on OnResize having prepared
        /// the buffer before setting mNotSupported.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (background == null)
            {
                return;
            }

            if (mNotSupported)
            {
                myBackBufferGraphics.DrawImage(NotSupported, 0, 0);
            }
            else 
            {
                PrepareBackBuffer();

                // Draw order: clear, full background, whistle frame, then text on top.
                myBackBufferGraphics.Clear(BackColor);

                myBackBufferGraphics.DrawImage(background, 0, 0);

                myBackBufferGraphics.DrawImage(bmpWhistle[bmpWhistleCount], 
                    (GameArea.Width - bmpWhistle[bmpWhistleCount].Width) / 2,
                    mSlider.Bottom + (GameArea.Height - mSlider.Bottom - bmpWhistle[bmpWhistleCount].Height) / 2);
                //Animate image
                if (SoundPlaying)
                {
                    bmpWhistleCount += 1;
                    if (bmpWhistleCount == 3)
                    {
                        bmpWhistleCount = 0;
                    }
                }

                // Measures a fixed five-digit template so the label stays put as the digits
                // change. The value is padded to five characters, so 8000 shows as " 8000".
                mSize = myBackBufferGraphics.MeasureString("Frequency : 00000Hz", mFreqFont);
                myBackBufferGraphics.DrawString("Frequency : "+Frequency.ToString().PadLeft(5)+"Hz", mFreqFont, mBrush, 
                        (Width-mSize.Width)/2, mSlider.Bottom + 20);

                // These two strings use fixed form coordinates and are not divided by
                // VGAMultiplier.
                mSize = myBackBufferGraphics.MeasureString("Press the Whistle", mBigFont);
                myBackBufferGraphics.DrawString("Press the Whistle", mBigFont, mBrush,
                        (Width - mSize.Width) / 2, 520);
                mSize = myBackBufferGraphics.MeasureString("www.vendor.example", mFont);
                myBackBufferGraphics.DrawString("www.vendor.example", mFont, mBrush, 
                        Width - mSize.Width, 600);
            }
            // Copies the whole composed buffer to the screen. When a tick invalidates only the
            // whistle, the paint is clipped to that region.
            e.Graphics.DrawImage(myBackBuffer, 0, 0);

        }

        protected override void OnPaintBackground(PaintEventArgs e)
        { 
            // Do NOT draw Background...  I will draw it for you. - Double Buffering routine
        }

        /// <summary>
        /// Runs when the form resizes, for example on rotation. At 0 and 180 degrees it prepares
        /// the buffer and enables normal painting. At 90 and 270 it builds a black card sized to
        /// the form with two centered lines and sets mNotSupported. It then shows or hides the
        /// slider and exit button to match.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            string strOrientation = "Screen Orientation";
            string strNS = "Not Supported";

            Font font = new Font("Arial", 15, FontStyle.Regular);
            SolidBrush brush = new SolidBrush( Color.White);
            SizeF sz = new SizeF();

            switch (Microsoft.WindowsCE.Forms.SystemSettings.ScreenOrientation)
            {

                case Microsoft.WindowsCE.Forms.ScreenOrientation.Angle0:
                    PrepareBackBuffer();
                    mNotSupported = false;
                    break;

                case Microsoft.WindowsCE.Forms.ScreenOrientation.Angle180:
                    PrepareBackBuffer();
                    mNotSupported = false;
                    break;

                case Microsoft.WindowsCE.Forms.ScreenOrientation.Angle270:
                    PrepareBackBuffer();
                    if (NotSupported != null)
                    {
                        NotSupported.Dispose();
                    }
                    NotSupported = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    using ( Graphics g = Graphics.FromImage(NotSupported))
                    {
                        g.Clear(Color.Black);
                        sz = g.MeasureString(strOrientation,  font);
                        // The first line sits one text height above the second. Example: Height
                        // 320 and a text height of 20 give y = 130 and y = 150.
                        g.DrawString(strOrientation,  font,brush, 
                            (Width - sz.Width) /2, 
                            (Height - sz.Height * 3) / 2);
                        sz = g.MeasureString(strNS, font);
                        g.DrawString(strNS, font, brush, 
                            (Width - sz.Width) / 2, 
                            (Height - sz.Height) / 2);
                    }
                    mNotSupported = true;
                    break;
                

                case Microsoft.WindowsCE.Forms.ScreenOrientation.Angle90:
                    PrepareBackBuffer();
                    if (NotSupported != null)
                    {
                        NotSupported.Dispose();
                    }
                    NotSupported = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    using (Graphics g = Graphics.FromImage(NotSupported))
                    {
                        g.Clear(Color.Black);
                        sz = g.MeasureString(strOrientation, font);
                        g.DrawString(strOrientation, font, brush, 
                            (Width - sz.Width) / 2, 
                            (Height - sz.Height * 3) / 2);
                        sz = g.MeasureString(strNS, font);
                        g.DrawString(strNS, font, brush, 
                            (Width - sz.Width) / 2, 
                            (Height - sz.Height) / 2);
                    }
                    mNotSupported = true;
                    break;

            }
            // The font and brush were created for this call only, so they are released here on
            // every path.
            font.Dispose();
            brush.Dispose();
            if (mNotSupported)
            {
                if (mSlider != null)
                {
                    mSlider.Visible = false;
                }
                if (mExitBtn != null)
                {
                    mExitBtn.Visible = false;
                }
            }
            else 
            {
                if (mSlider != null)
                {
                    mSlider.Visible = true;
                }
                if (mExitBtn != null)
                {
                    mExitBtn.Visible = true;
                }
            }

        }

        /// <summary>
        /// Stops the loop and the timer when the form loses activation.
        /// </summary>
        protected override void OnDeactivate(EventArgs e)
        {
            StopSound();
        }

        /// <summary>
        /// Repaints everything on activation, replacing whatever covered the form.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// A tap inside the whistle band toggles the sound. Taps elsewhere are ignored.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (checkPoint(new Point(e.X,e.Y )))
            {
                if (!SoundPlaying)
                {
                    StartSound();
                }
                else
                {
                    StopSound();
                }

            }
        }

        /// <summary>
        /// Returns true if any WhistleArea square contains the point, checking them in order and
        /// stopping at the first hit.
        /// </summary>
        private bool checkPoint(Point check)
        {
            foreach (Rectangle rect in WhistleArea)
            {
                if (rect.Contains(check))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks the clip stale, copies the new value and repaints the label. A tone that is
        /// already playing keeps sounding, because StartSound runs only when nothing is playing.
        /// The new frequency is heard after the user stops and taps again.
        /// </summary>
        private void mSlider_ValueChanged(object sender, EventArgs e)
        {

            FrequencyChanged = true;
            Frequency = mSlider.Value;
            Invalidate();
        }

        private void mScroll_IndexChanged(object sender, int Position)
        {
            FrequencyChanged = true;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mSlider = new global::CustomControls.Slider();
            this.SuspendLayout();
            // 
            // mSlider
            // 
            this.mSlider.AdjustToNearest = true;
            this.mSlider.BarInnerColor = System.Drawing.Color.SlateGray;
            this.mSlider.BarOuterColor = System.Drawing.Color.LightGray;
            this.mSlider.BarPenColor = System.Drawing.Color.DarkGreen;
            this.mSlider.Location = new System.Drawing.Point(10, 50);
            this.mSlider.Maximum = 22000;
            this.mSlider.Minimum = 8000;
            this.mSlider.Name = "mSlider";
            this.mSlider.Size = new System.Drawing.Size(220, 30);
            this.mSlider.Step = 500;
            this.mSlider.TabIndex = 0;
            this.mSlider.ThumbDownColor = System.Drawing.Color.SteelBlue;
            this.mSlider.ThumbSize = 58;
            this.mSlider.ThumbUpColor = System.Drawing.Color.SkyBlue;
            this.mSlider.Value = 8000;
            this.mSlider.ValueChanged += new System.EventHandler(this.mSlider_ValueChanged);
            // 
            // GameForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this.mSlider);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "GameForm";
            this.Text = "GameForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);

        }

        #endregion Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer container when it exists, then the base form, which disposes its
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }


}
