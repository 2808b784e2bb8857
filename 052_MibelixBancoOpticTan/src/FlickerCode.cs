/*
 * Draws an optical flicker code: a user control with five white bars on black, which a timer
 * switches on and off to send a hex string one nibble at a time. ShowOptic or ShowSimulation first
 * write the inputs into the static Global fields and then call Start. Start rebuilds the nibble
 * table and has InitGrafik turn those fields into the data string through OpticTanV3 or
 * OpticTanV4. Each timer tick sets the showBlock flags for the current character through SetOptTan
 * and then invalidates, and OnPaint draws only the bars those flags allow. FlickerSize and
 * Orientation set the control's size, and Log passes progress text to any subscriber.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Mibelix.Banco.OpticTan
{
  //#############################################################################
  //#############################################################################  
  public enum Orientation
  {
    Horizontal,
    Vertical
  }

  //***************************************************************************

  public class FlickerCode : System.Windows.Forms.UserControl
  {
    public delegate void DelLog(string text);
    /// <summary>
    /// Receives progress text from DoLog; with no subscriber the messages are dropped.
    /// </summary>
    public event DelLog Log = null;

    private const int HIGH = 1;
    private const int LOW = 0;

    /// <summary>
    /// Each character takes two steps: ST_CLK1_UP shows it with the clock bar lit, then ST_CLK1_DN
    /// shows it again with the clock bar dark and advances usPos.
    /// </summary>
    private const int ST_CLK1_UP = 0;
    private const int ST_CLK1_DN = 1;
    /// <summary>
    /// Index into data of the character being shown; Start resets it and it wraps to 0 after the
    /// last character.
    /// </summary>
    private int usPos = 0;
    private int usState = ST_CLK1_UP;

    /// <summary>
    /// Hex string being flashed, built by InitGrafik; while it is empty Start leaves the timer off.
    /// </summary>
    private string data = "";
    /// <summary>
    /// Maps each uppercase hex digit to its four bits, most significant first; filled by
    /// InitArrays.
    /// </summary>
    private readonly Dictionary<string, int[]> tab = new Dictionary<string, int[]>();

    private System.Windows.Forms.Timer timer;

    private Orientation m_Orientation;
    private int m_FlickerSize;
    /// <summary>
    /// One flag per bar, index 0 the clock bar and 1 to 4 the nibble bits; all five are lit until
    /// the first tick.
    /// </summary>
    private bool[] showBlock = {true, true, true, true, true};
    private readonly SolidBrush brushWhite = new SolidBrush(Color.White);
    private readonly SolidBrush brushBlack = new SolidBrush(Color.Black);
    private readonly SolidBrush brushGray  = new SolidBrush(Color.LightGray);

    //***************************************************************************
    public FlickerCode()
    {
      try
      {
        InitializeComponent();

        // Delete focus
        this.SetStyle(ControlStyles.Selectable, false);
        // Opaque together with the empty OnPaintBackground leaves all drawing to OnPaint, which
        // fills the black background itself; ResizeRedraw repaints the bars at the new proportions
        // after each resize.
        this.SetStyle(ControlStyles.UserPaint |
                ControlStyles.Opaque |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint, true);

        this.DoubleBuffered = true;

        //Init Timer
        this.timer = new System.Windows.Forms.Timer();
        this.timer.Tick += this.timer_Tick;
        // One tick every 50 ms, so a character lasts two ticks; the Interval property can change
        // this later.
        this.timer.Interval = 50;
        // Stays off until Start has a non-empty data string.
        this.timer.Enabled = false;

      }
      catch (Exception e)
      {
        MessageBox.Show(e.ToString(), "MibelixOpticTan.FlickerCode.Init");
      }
    }

    //***************************************************************************
    /// <summary>
    /// Flicker Simulation
    /// </summary>
    public void ShowSimulation()
    {
      try
      {
        // Fixed sample inputs for version 13, then the same path as ShowOptic.
        Global.Version = "13";
        Global.StartCode = "91717556";
        Global.Bde1 = "7110500000";
        Global.Bde2 = "100,00";
        Global.Bde3 = "";

        //************************
        DoLog("Start Simulation");
        DoLog("Size = " + this.FlickerSize + " " + this.Height + " " + this.Width);
        Start();
      }
      catch (Exception e)
      {
        MessageBox.Show(e.ToString(), "MibelixOpticTan.FlickerCode.ShowSimulation");
      }
    }

    //***************************************************************************
    /// <summary>
    /// Flicker Code
    /// </summary>
    public void ShowOptic(String version, string startCode, string bde1, string bde2, string bde3)
    {
      // Start reads these static fields through InitGrafik, so they must be written before it is
      // called.
      Global.Version = version;
      Global.StartCode = startCode;
      Global.Bde1 = bde1;
      Global.Bde2 = bde2;
      Global.Bde3 = bde3;

      Start();
    }

    //***************************************************************************
    public void Start()
    {
      //Initialisierung der Sonderzeichen
      this.DoLog("InitArrays");
      this.InitArrays();

      //Aufbereiten der Daten
      this.DoLog("InitGrafik");
      // For a version other than "13" or "14", or if encoding throws, data is left empty and the
      // timer stays off.
      this.InitGrafik();
      // Restart from the first character with the clock bar up.
      this.usPos = 0;
      this.usState = ST_CLK1_UP;
      this.DoLog("Start Timer");
      this.timer.Enabled = this.data.Length > 0;
    }

    //***************************************************************************

    private void timer_Tick(object sender, System.EventArgs e)
    {
      try
      {
        // Stopped while the tick runs and restarted only at the end, so an exception leaves it off
        // through the catch.
        this.timer.Enabled = false;

        switch (this.usState)
        {
          case ST_CLK1_UP:
            // The data string holds only uppercase hex digits, because Helper.IntToHex upper-cases
            // and BCD fields hold 0 to 9 or F; any other character would fail the tab lookup and
            // land in the catch.
            this.SetOptTan(1, this.data[this.usPos].ToString());
            this.usState = ST_CLK1_DN;
            break;

          case ST_CLK1_DN:
            this.SetOptTan(0, this.data[this.usPos].ToString());
            this.usState = ST_CLK1_UP;

            // After the clock-down half, move to the next character; past the end, wrap to 0 so
            // the code repeats until stopped.
            this.usPos++;
            if (this.usPos >= this.data.Length) this.usPos = 0;
            break;
        }

        // A hidden control skips the repaint but keeps stepping through the data.
        if (this.Visible)
        {
          this.Invalidate();
        }
        this.timer.Enabled = true;
      }
      catch (Exception ex)
      {
        this.timer.Enabled = false;
        MessageBox.Show(ex.ToString(), "MibelixOpticTan.FlickerCode.Timer");
      }
    }

    //***************************************************************************
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
      if (this.DesignMode) return;

      float sizeHeight = this.Height;
      float sizeWidth  = this.Width;

      // The layout uses a 25-unit grid: for a 250 x 150 horizontal control, xUnit is 10 and yGap
      // 15, so the bars are 30 wide and 120 high at x = 10, 60, 110, 160, 210, with 20 between
      // them; vertical mode uses the same grid on the height.
      float xUnit = sizeWidth / 25;
      float yUnit = sizeHeight / 25;
      float yGap = sizeHeight / 10;
      float xGap = sizeWidth / 10;
      float width;
      float height;
      if (this.Orientation == Orientation.Horizontal)
      {
        width = xUnit * 3;
        height = sizeHeight - 2 * yGap;
      }
      else
      {
        width = sizeWidth - 2 * xGap;
        height = yUnit * 3;
      }
      RectangleF[] WhiteRectangle = new RectangleF[5];

      if (this.Orientation == Orientation.Horizontal)
      {
        WhiteRectangle[0] = new RectangleF(1 * xUnit, yGap, width, height);
        WhiteRectangle[1] = new RectangleF(6 * xUnit, yGap, width, height);
        WhiteRectangle[2] = new RectangleF(11 * xUnit, yGap, width, height);
        WhiteRectangle[3] = new RectangleF(16 * xUnit, yGap, width, height);
        WhiteRectangle[4] = new RectangleF(21 * xUnit, yGap, width, height);
      }
      else
      {
        // Vertically, bar 0 (the clock) sits at the bottom and bar 4 at the top.
        WhiteRectangle[0] = new RectangleF(xGap, 21 * yUnit, width, height);
        WhiteRectangle[1] = new RectangleF(xGap, 16 * yUnit, width, height);
        WhiteRectangle[2] = new RectangleF(xGap, 11 * yUnit, width, height);
        WhiteRectangle[3] = new RectangleF(xGap, 6 * yUnit, width, height);
        WhiteRectangle[4] = new RectangleF(xGap, yUnit, width, height);
      }
  
      //backGround
      e.Graphics.FillRectangle(brushBlack, this.ClientRectangle);

      //ReferenzDarstellung
      List<PointF[]> listStartIndikatoren = new List<PointF[]>();

      // Gray triangles mark the first and last bar, reaching from the control's edge to 3 pixels
      // short of the bars, with a base spanning the middle three fifths of the bar; in vertical
      // mode they sit at the left edge.
      if (Orientation == Orientation.Horizontal)
      {
        listStartIndikatoren.Add(new PointF[]
        {
          new PointF(xUnit + width / 5, 0),
          new PointF(xUnit + width - width / 5, 0),
          new PointF(xUnit + width / 2, yGap - 3)
        });

        listStartIndikatoren.Add(new PointF[]
        {
          new PointF(21 * xUnit + width / 5, 0),
          new PointF(21 * xUnit + width - width / 5, 0),
          new PointF(21 * xUnit + width / 2, yGap - 3)
        });
      }
      else
      {
        listStartIndikatoren.Add(new PointF[]
        {
          new PointF(0, yUnit + height / 5),
          new PointF(0, yUnit + height - height / 5),
          new PointF(xGap - 3, yUnit + height / 2)
        });

        listStartIndikatoren.Add(new PointF[]
        {
          new PointF(0, 21 * yUnit + height / 5),
          new PointF(0, 21 * yUnit + height - height / 5),
          new PointF(xGap - 3, 21 * yUnit + height / 2)
        });
      }

      foreach (PointF[] points in listStartIndikatoren)
      {
        e.Graphics.FillPolygon(brushGray, points);
      }


      // Bars whose flag is off stay black from the background fill.
      for (int i = 0; i < 5; i++)
        if (showBlock[i]) e.Graphics.FillRectangle(brushWhite, WhiteRectangle[i]);
    }

    /// <summary>
    /// Left empty so nothing is erased before OnPaint, which covers the whole client area.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }


    //***************************************************************************
    private void InitArrays()
    {
      // Clearing first lets Start run more than once, since Add throws on a key already present.
      this.tab.Clear();
      this.tab.Add("0", new int[4]);
      this.tab.Add("1", new int[] { 0, 0, 0, 1 });
      this.tab.Add("2", new int[] { 0, 0, 1, 0 });
      this.tab.Add("3", new int[] { 0, 0, 1, 1 });
      this.tab.Add("4", new int[] { 0, 1, 0, 0 });
      this.tab.Add("5", new int[] { 0, 1, 0, 1 });
      this.tab.Add("6", new int[] { 0, 1, 1, 0 });
      this.tab.Add("7", new int[] { 0, 1, 1, 1 });
      this.tab.Add("8", new int[] { 1, 0, 0, 0 });
      this.tab.Add("9", new int[] { 1, 0, 0, 1 });
      this.tab.Add("A", new int[] { 1, 0, 1, 0 });
      this.tab.Add("B", new int[] { 1, 0, 1, 1 });
      this.tab.Add("C", new int[] { 1, 1, 0, 0 });
      this.tab.Add("D", new int[] { 1, 1, 0, 1 });
      this.tab.Add("E", new int[] { 1, 1, 1, 0 });
      this.tab.Add("F", new int[] { 1, 1, 1, 1 });
    }

    //***************************************************************************
    private string SortBytes(string sin)
    {
      string sout = "";
      // Swaps each pair of characters: "0A3C" becomes "A0C3", so the second hex digit of each byte
      // is flashed first. Assumes an even length, since each pass reads position i + 1.
      for (int i = 0; i < sin.Length; i += 2)
      {
        sout += sin.Substring(i + 1, 1) + sin.Substring(i, 1);
      }
      return sout;
    }


    //***************************************************************************
    private void SetOptTan(int clk1, string nibble)
    {
      // Bar 0 follows the clock, and bars 1 to 4 take the nibble bits from least to most
      // significant; for "6" ({0,1,1,0}) bars 2 and 3 light while bars 1 and 4 stay dark.
      if (clk1 == 1) showBlock[0] = true;
      else           showBlock[0] = false;

      if (this.tab[nibble][3] == 1) showBlock[1] = true;
      else                          showBlock[1] = false;

      if (this.tab[nibble][2] == 1) showBlock[2] = true;
      else                          showBlock[2] = false;

      if (this.tab[nibble][1] == 1) showBlock[3] = true;
      else                          showBlock[3] = false;

      if (this.tab[nibble][0] == 1) showBlock[4] = true;
      else                          showBlock[4] = false;
    }

    //***************************************************************************
    private void InitGrafik()
    {
      try
      {
        // Reset first so a previous code is not replayed when the new one cannot be built.
        this.data = "";
        if (Global.Version == "13")
        {
          //****** OpticTan V3 ******
          OpticTanV3 oCode = new OpticTanV3(Global.StartCode, Global.Bde1, Global.Bde2, 3);
          // The three nibbles 0, F, F go ahead of the swapped code on every pass of the loop; the
          // 3 passed to OpticTanV3 selects right-side filling and the byte count plus one, and
          // Global.Bde3 is not used here.
          this.data = "0FF" + this.SortBytes(oCode.Code);
        }
        else if (Global.Version == "14")
        {
          //****** OpticTan V4 ******
          OpticTanV4 oCode = new OpticTanV4(Global.StartCode, Global.Bde1, Global.Bde2, Global.Bde3);
          this.data = "0FF" + this.SortBytes(oCode.Code);
        }
      }
      catch (Exception exp)
      {
        MessageBox.Show(exp.ToString(), "MibelixOpticTan.FlickerCode.InitGrafik");
      }
    }

    /// <summary>
    /// Vergroesserung und Verkleinerung des Flickercodes
    /// </summary>
    public int FlickerSize
    {
      set
      {
        this.m_FlickerSize = value;
        // The control is resized at once, keeping the 1.7 ratio from DoResize.
        this.DoResize();
        this.DoLog("Width = " + this.Width + " / Height = " + this.Height);
      }
      get
      {
        return this.m_FlickerSize;
      }
    }

    //***************************************************************************
    private void DoResize()
    {
      // The long side takes FlickerSize and the short side FlickerSize / 1.7, truncated: 340 gives
      // 340 x 200 horizontally or 200 x 340 vertically.
      if (this.Orientation == Orientation.Horizontal)
      {
        this.Width = this.FlickerSize;
        this.Height = (int)(this.Width / 1.7);
      }
      else
      {
        this.Height = this.FlickerSize;
        this.Width = (int)(this.Height / 1.7);
      }
    }

    //***************************************************************************
    private void DoLog(String text)
    {
      if (this.Log != null)
      {
        this.Log(text);
      }
    }

    //***************************************************************************
    public Orientation Orientation
    {
      set
      {
        // Width and Height are swapped, then DoResize sets both again from FlickerSize for the new
        // orientation; while FlickerSize is still 0 this makes the control 0 x 0.
        this.m_Orientation = value;
        int sizeTmp = this.Width;
        this.Width = this.Height;
        this.Height = sizeTmp;
        this.DoResize();
      }
      get
      {
        return this.m_Orientation;
      }
    }
    //***************************************************************************
    public int Interval
    {
      // Milliseconds per tick; a character spans two ticks.
      get { return this.timer.Interval; }
      set { this.timer.Interval = value; }
    }

    //***************************************************************************
    private void InitializeComponent()
    {
      // 
      // FlickerCode
      // 
      this.SuspendLayout();
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Margin = new System.Windows.Forms.Padding(2);
      this.Name = "FlickerCode";
      this.ResumeLayout(false);
    }

    private void FlickerCode_Resize(object sender, System.EventArgs e)
    {
      int i = this.Width;
    }

    private void FlickerCode_SizeChanged(object sender, System.EventArgs e)
    {
      int i = this.Width;
    }
  }

}
