/*
 * Opens a GameForm, feeds it mouse events by invoking its protected handlers through reflection,
 * renders it with DrawToBitmap and reads private fields. The tests check layout, the frequency set
 * by the slider, tone toggling, exit and orientation handling. Pump runs queued window messages
 * and timer ticks on the test thread, since no message loop runs. Tests change shared static
 * state: the screen bounds, VGAMultiplier and SystemSettings.ScreenOrientation. For that reason
 * parallel runs are turned off.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Dog_Whistle;
using SystemSettings = Microsoft.WindowsCE.Forms.SystemSettings;
using ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the form the program builds through its own mouse handling and painting. Runs under
/// Xvfb with a 480x640 screen and a window manager, as the README's command sets up.
/// </summary>
public class GameFormTests
{
    static readonly Color Background = Color.FromArgb(0x20, 0x30, 0x40);
    static readonly Color Whistle = Color.FromArgb(0xC0, 0xC0, 0xC0);
    static readonly Color Close = Color.FromArgb(0xA0, 0x30, 0x30);
    static readonly Color CloseDown = Color.FromArgb(0x60, 0x20, 0x20);
    static readonly Point WhistlePoint = new Point(260, 370);
    /// <summary>
    /// These are 0.2 s and 0.1 s at 44100 samples a second: 8820 and 4410.
    /// </summary>
    const int NoteSamples = 8820;
    const int RestSamples = 4410;

    static GameForm Open()
    {
        GameForm form = new GameForm();
        form.Show();
        // Waits for the form to grow to the screen's size so the layout checks see it full-screen.
        // Pump stops after 5 s either way.
        Pump(() => form.Size == Screen.PrimaryScreen.Bounds.Size);
        return form;
    }

    static void Pump(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(5);
        while (!done() && DateTime.Now < end)
        {
            // DoEvents is the only place messages and Timer ticks are processed, since the tests
            // run no Application.Run loop.
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
    }

    static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    static void Mouse(Control control, string handler, int x, int y)
    {
        // Calls the handler directly with a one-click left press, so coordinates outside the
        // control reach it unchanged, with no window message or hit-testing involved.
        control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
    }

    static Bitmap Paint(Control control)
    {
        Bitmap shot = new Bitmap(control.Width, control.Height);
        // Renders the control, its children included, into an off-screen bitmap.
        control.DrawToBitmap(shot, new Rectangle(Point.Empty, control.Size));
        return shot;
    }

    static void AssertColor(Color expected, Bitmap shot, int x, int y)
    {
        // Compares ARGB integers, so named colours match equal RGB values and alpha must be equal
        // too.
        Assert.Equal(expected.ToArgb(), shot.GetPixel(x, y).ToArgb());
    }

    static bool HasText(Bitmap shot, int top, int bottom)
    {
        for (int y = top; y < bottom; y++)
        {
            for (int x = 0; x < shot.Width; x++)
            {
                if (shot.GetPixel(x, y).ToArgb() == Color.White.ToArgb())
                {
                    return true;
                }
            }
        }
        return false;
    }

    static bool Playing(GameForm form)
    {
        return Field<bool>(form, "SoundPlaying") && Field<System.Windows.Forms.Timer>(form, "mTimer").Enabled;
    }

    static float Frequency(GameForm form)
    {
        return Field<float>(form, "Frequency");
    }

    /// <summary>
    /// Checks the WAV the form handed to its player: 16-bit mono PCM at 44100 Hz, the note
    /// at hz for 0.2 s, then 0.1 s of silence.
    /// </summary>
    static void AssertTone(GameForm form, float hz)
    {
        byte[] wav = Field<MemoryStream>(form, "stream").ToArray();
        Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
        // Offset 4 holds the RIFF size: the file length less the 8 bytes of the RIFF tag and the
        // size field.
        Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
        Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
        // Offsets 20 and 22 hold format tag 1 (PCM) and one channel.
        Assert.Equal(new short[] { 1, 1 }, new[] { BitConverter.ToInt16(wav, 20), BitConverter.ToInt16(wav, 22) });
        Assert.Equal(44100, BitConverter.ToInt32(wav, 24));
        Assert.Equal(16, BitConverter.ToInt16(wav, 34));
        Assert.Equal("data", Encoding.ASCII.GetString(wav, 36, 4));
        // (8820 + 4410) * 2 = 26460 bytes, two per 16-bit sample, for note and rest together.
        Assert.Equal((NoteSamples + RestSamples) * 2, BitConverter.ToInt32(wav, 40));

        // The note must measure within 100 of amplitude 10000 at hz and under 100 at hz - 500, so
        // it is a pure tone at that frequency.
        Assert.InRange(Amplitude(wav, hz), 9900, 10100);
        Assert.InRange(Amplitude(wav, hz - 500), 0, 100);
        // Samples start after the 44-byte header, and every rest sample must be zero.
        for (int i = NoteSamples; i < NoteSamples + RestSamples; i++)
        {
            Assert.Equal(0, BitConverter.ToInt16(wav, 44 + i * 2));
        }
    }

    static double Amplitude(byte[] wav, double hz)
    {
        double re = 0, im = 0;
        for (int i = 0; i < NoteSamples; i++)
        {
            double sample = BitConverter.ToInt16(wav, 44 + i * 2);
            re += sample * Math.Cos(2 * Math.PI * hz * i / 44100);
            im += sample * Math.Sin(2 * Math.PI * hz * i / 44100);
        }
        // Correlates the note with a cosine and a sine at hz, one bin of a discrete Fourier
        // transform. Over whole cycles, A·sin at hz sums to about A·N/2, so this returns about A.
        // 8000 Hz over 8820 samples is exactly 1600 cycles and 7500 Hz is 1500, so the off
        // frequency sums to near zero.
        return 2 * Math.Sqrt(re * re + im * im) / NoteSamples;
    }

    [Fact]
    public void OpensFullScreenWithItsScreen()
    {
        using (GameForm form = Open())
        {
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, form.Size);
            Bitmap shot = Paint(form);
            AssertColor(Background, shot, 5, 300);
            AssertColor(Whistle, shot, 240, 360);
            Assert.True(HasText(shot, 100, 125), "frequency label");
            Assert.True(HasText(shot, 520, 550), "press the whistle");
            Assert.True(HasText(shot, 600, 620), "web address");

            Control exit = Field<Control>(form, "mExitBtn");
            // The button is 72 pixels square at the top-right corner of the 480-pixel-wide screen:
            // 480 - 72 = 408.
            Assert.Equal(new Rectangle(408, 0, 72, 72), exit.Bounds);
            AssertColor(Close, Paint(exit), 36, 36);
            Control slider = Field<Control>(form, "mSlider");
            Assert.True(slider.Visible);
            AssertColor(Color.SkyBlue, Paint(slider), 29, 15);
            // Above the bar the slider shows the form's background colour.
            AssertColor(Background, Paint(slider), 150, 2);
        }
    }

    [Fact]
    public void DraggingTheSliderPicksTheFrequencyInSteps()
    {
        using (GameForm form = Open())
        {
            Control slider = Field<Control>(form, "mSlider");
            Assert.Equal(8000f, Frequency(form));
            Mouse(slider, "OnMouseDown", 29, 15);
            AssertColor(Color.SteelBlue, Paint(slider), 29, 15);
            // Moves past either end clamp the frequency to 22000 and 8000. Each move updates it
            // only because the press is still held.
            Mouse(slider, "OnMouseMove", slider.Width + 40, 15);
            Assert.Equal(22000f, Frequency(form));
            Mouse(slider, "OnMouseMove", 100, 15);
            Assert.Equal(14000f, Frequency(form));
            Mouse(slider, "OnMouseMove", -40, 15);
            Assert.Equal(8000f, Frequency(form));
            Mouse(slider, "OnMouseUp", -40, 15);
            AssertColor(Color.SkyBlue, Paint(slider), 29, 15);

            // A move with no press held leaves the value alone.
            Mouse(slider, "OnMouseMove", 150, 15);
            Assert.Equal(8000f, Frequency(form));
        }
    }

    [Fact]
    public void TappingTheWhistleTogglesTheToneAndTheShake()
    {
        using (GameForm form = Open())
        {
            // A tap away from the whistle starts nothing and builds no WAV stream.
            Mouse(form, "OnMouseDown", 10, 600);
            Assert.False(Playing(form));
            Assert.Null(Field<MemoryStream>(form, "stream"));

            Mouse(form, "OnMouseDown", WhistlePoint.X, WhistlePoint.Y);
            Assert.True(Playing(form));
            AssertTone(form, 8000);
            int first = Field<int>(form, "bmpWhistleCount");
            // The shake advances on timer ticks, which run only while Pump processes messages.
            Pump(() => Field<int>(form, "bmpWhistleCount") != first);
            Assert.NotEqual(first, Field<int>(form, "bmpWhistleCount"));

            Mouse(form, "OnMouseDown", WhistlePoint.X, WhistlePoint.Y);
            Assert.False(Field<bool>(form, "SoundPlaying"));
            Assert.False(Field<System.Windows.Forms.Timer>(form, "mTimer").Enabled);
            int frozen = Field<int>(form, "bmpWhistleCount");
            Paint(form);
            Assert.Equal(frozen, Field<int>(form, "bmpWhistleCount"));

            // Leaving the form stops the tone as well.
            Mouse(form, "OnMouseDown", WhistlePoint.X, WhistlePoint.Y);
            Assert.True(Playing(form));
            // OnDeactivate is called directly, as when the form loses focus.
            form.GetType().GetMethod("OnDeactivate", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { EventArgs.Empty });
            Assert.False(Field<bool>(form, "SoundPlaying"));
        }

        // On a 240x320 screen the whistle is drawn at half size, and a tap on it still starts the tone.
        Screen screen = Screen.PrimaryScreen;
        // Overwrites the private bounds of the Screen object that PrimaryScreen returned, so Open
        // waits for a 240x320 form. The finally block restores the bounds for later tests.
        FieldInfo bounds = typeof(Screen).GetField("bounds", BindingFlags.NonPublic | BindingFlags.Instance);
        Rectangle real = screen.Bounds;
        bounds.SetValue(screen, new Rectangle(0, 0, 240, 320));
        // Set before Open so the new form lays out for the small screen.
        GameForm.VGAMultiplier = 2;
        try
        {
            using (GameForm form = Open())
            {
                AssertColor(Whistle, Paint(form), 120, 199);
                Mouse(form, "OnMouseDown", 120, 199);
                Assert.True(Playing(form));
                Mouse(form, "OnMouseDown", 120, 199);
            }
        }
        finally
        {
            bounds.SetValue(screen, real);
        }
    }

    [Fact]
    public void SliderChangeTakesEffectOnTheNextStart()
    {
        using (GameForm form = Open())
        {
            Control slider = Field<Control>(form, "mSlider");
            Mouse(form, "OnMouseDown", WhistlePoint.X, WhistlePoint.Y);
            // Pressing at slider.Width clamps to the maximum, 22000, while the 8000 tone is still
            // playing.
            Mouse(slider, "OnMouseDown", slider.Width, 15);
            Mouse(slider, "OnMouseUp", slider.Width, 15);
            Assert.Equal(22000f, Frequency(form));
            // The stream still holds the 8000 tone, so a change while playing does not rebuild it.
            AssertTone(form, 8000);

            Mouse(form, "OnMouseDown", WhistlePoint.X, WhistlePoint.Y);
            // Stopping and starting again builds the WAV from the new frequency.
            Mouse(form, "OnMouseDown", WhistlePoint.X, WhistlePoint.Y);
            Assert.True(Playing(form));
            AssertTone(form, 22000);
            Mouse(form, "OnMouseDown", WhistlePoint.X, WhistlePoint.Y);
        }
    }

    [Fact]
    public void ExitButtonClosesTheForm()
    {
        // Not in a using block, because the click itself must close and dispose the form.
        GameForm form = Open();
        Control exit = Field<Control>(form, "mExitBtn");

        // Released off the button: no click.
        Mouse(exit, "OnMouseDown", 36, 36);
        AssertColor(CloseDown, Paint(exit), 36, 36);
        // (-100, 200) lies outside the button's client rectangle, so the release only clears the
        // pressed image.
        Mouse(exit, "OnMouseUp", -100, 200);
        AssertColor(Close, Paint(exit), 36, 36);
        Assert.False(form.IsDisposed);

        Mouse(exit, "OnMouseDown", 36, 36);
        Mouse(exit, "OnMouseUp", 36, 36);
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void LandscapeShowsTheNotSupportedNotice()
    {
        using (GameForm form = Open())
        {
            Control slider = Field<Control>(form, "mSlider");
            Control exit = Field<Control>(form, "mExitBtn");
            try
            {
                // Each pair turns sideways and then upright again, covering both landscape angles
                // and both portrait ones.
                foreach (ScreenOrientation[] turn in new[]
                {
                    new[] { ScreenOrientation.Angle90, ScreenOrientation.Angle0 },
                    new[] { ScreenOrientation.Angle270, ScreenOrientation.Angle180 }
                })
                {
                    SystemSettings.ScreenOrientation = turn[0];
                    form.Size = new Size(640, 480);
                    Bitmap shot = Paint(form);
                    // The notice replaces the game: black where the background and whistle were,
                    // with text somewhere on the form.
                    AssertColor(Color.Black, shot, 5, 300);
                    AssertColor(Color.Black, shot, 240, 360);
                    Assert.True(HasText(shot, 0, shot.Height), "notice");
                    Assert.False(slider.Visible);
                    Assert.False(exit.Visible);

                    SystemSettings.ScreenOrientation = turn[1];
                    form.Size = new Size(480, 600);
                    AssertColor(Whistle, Paint(form), 240, 360);
                    Assert.True(slider.Visible);
                    Assert.True(exit.Visible);
                }
            }
            finally
            {
                // ScreenOrientation is static, so it is put back to Angle0 even when an assertion
                // fails.
                SystemSettings.ScreenOrientation = ScreenOrientation.Angle0;
            }
        }
    }
}
