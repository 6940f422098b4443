using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Microsoft.Win32;
using WindowsFormsDataGridView;


namespace ObdDiagScanWpf {

  public sealed partial class Page_Freeze : Page {
    private UserControlDataGridView   DataGrid;

    private BackgroundWorker          BgwRefresh;
    private Double                    _value;
    private Boolean                   _parseRcStatus;
    private Int32[]                   _data;
    private int                       _iCurrentSample;
    private String                    _sCurrentResponce;
    private String                    _sReturnOriginal;

    private delegate void         pIhm_orginal(Control pObject, bool pShow, string pText, int pRow);

    public Page_Freeze() {
      InitializeComponent();
      // This is the byte buffer shared by all parsers; it is reused for every PID and holds at
      // most 8 bytes.
      _data = new Int32[8];
     }


    private void Loaded_Freeze(object sender, RoutedEventArgs e) {
      // Clearing the journal means Back cannot return to earlier pages. Leaving is done only
      // through the Menu button, which navigates forward.
      while (NavigationService.CanGoBack) {
        NavigationService.RemoveBackEntry();
      }

      g.SendDebug("***************************************************");
      g.SendDebug("**************** Page_Freeze.Loaded ***************");
      g.SendDebug("***************************************************");
                                      
      WindowsFormsHost xHost = new WindowsFormsHost();
      string[] xColumn = new string[4];
      int[] xWidth = new int[4];
      xColumn[0] = Messages.PID_HEADER;
      xColumn[1] = Messages.PID_PARAM;
      xColumn[2] = Messages.PID_VALUE;
      xColumn[3] = Messages.PID_UNIT;

      xWidth[0] = 10;
      xWidth[1] = 50;
      xWidth[2] = 20;
      xWidth[3] = 20;

      DataGrid = new UserControlDataGridView(xColumn, xWidth);
      DataGrid.Location = new System.Drawing.Point(10, 10);

      // The grid is inset by 10 px on each side of GridResult, which matches its location of (10,
      // 10).
      DataGrid.Width = Convert.ToInt16(GridResult.ActualWidth) - 20;
      DataGrid.Height = Convert.ToInt16(GridResult.ActualHeight) - 20;
      DataGrid.ResizeColum();

      // The four g._PID arrays are parallel. Row i of the grid belongs to index i in each of them,
      // and later updates rely on that.
      for (int I = 0; I < g._PIDStrings.Length; I++) {
        string[] xResult = new string[4];
        xResult[0] = g._PIDStrings[I];
        xResult[1] = g._PIDDescriptions[I];
        xResult[2] = Messages.VALUE_DEFAULT;
        xResult[3] = g._PIDUnits[I];
        DataGrid.AddRow(xResult);
      }
      xHost.Child = DataGrid;
      GridResult.Children.Add(xHost);

      BackgroundFreezeRefresh();
    }


    private void NavigateToMenu_ClickLeft(object sender, RoutedEventArgs e) {
      MenuPrincipal xMenuPrincipal = new MenuPrincipal();
      NavigationService.Navigate(xMenuPrincipal);
    }


    /// <summary>
    /// Column 2 is the value column; the other columns stay untouched.
    /// </summary>
    private void Reset_Click(object sender, RoutedEventArgs e) {

      for (int I = 0; I < g._PIDStrings.Length; I++) {
        DataGrid.UpdateCell(I, 2, Messages.VALUE_DEFAULT);
      }
      BackgroundFreezeRefresh();
    }


    private void BackgroundFreezeRefresh() {
      // All three buttons stay disabled until OnWorkCompleted_BgwRefreshFreeze. This stops a
      // second worker from sharing the adapter and the shared fields, and stops navigation away
      // mid-query.
      Button_Refresh.IsEnabled = false;
      Button_Save.IsEnabled = false;
      Button_Right.IsEnabled = false;
      BgwRefresh = new BackgroundWorker();
      BgwRefresh.DoWork += new DoWorkEventHandler(OnWork_BgwRefreshFreeze);
      BgwRefresh.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkCompleted_BgwRefreshFreeze);
      BgwRefresh.RunWorkerAsync();
    }

    
    private void OnWork_BgwRefreshFreeze(object sender, DoWorkEventArgs e) {
      pIhm_orginal pCallDataGridUpdateRow = new pIhm_orginal(DataGrid_Update);
      // Dispatcher.Invoke runs synchronously on the UI thread, so the worker waits for each label
      // or cell update. Controls are touched only through this path.
      this.Dispatcher.Invoke(pCallDataGridUpdateRow
                           , new object[] {Label_Comment, false, "PID DTC in Progress... " + _iCurrentSample, _iCurrentSample});
      g.comm.IncrementalSend();
      // Returning here still raises RunWorkerCompleted, which re-enables the buttons.
      if (g._PIDStrings.Length == 0) {
        return;
      }

      // Request Supported PID
      string xRequest;
      string xResponce;
      int xt = 0;
      this.Dispatcher.Invoke(pCallDataGridUpdateRow
                           , new object[] {Label_Comment, false, "Get PIDs", _iCurrentSample});
      // The supported-DTC request is sent up to 5 times and stops at the first response that
      // parses.
      do {
        xRequest = "0301";
        g.comm.DirectSend(xRequest);
        g.AddToLog("Request = " + xRequest, false);
        xResponce = g.GetWco().m_sReturn;
        g.AddToLog("Responce = " + xResponce, false);
        _parseRcStatus = HandleListSupportedPiDandDtC(xResponce, out _sReturnOriginal);
        g.AddToLog("_sReturnOriginal = " + _sReturnOriginal, false);
        if (_parseRcStatus) {
          g.AddToLog("_parseRcStatus OK : " + _sReturnOriginal, true);
          break;
        }
        xt++;
        g.AddToLog("Timeout = " + _sCurrentResponce, true);
      } while (xt < 5);

      // Passing row -1 routes the text to TextBox_Log instead of a grid cell.
      this.Dispatcher.Invoke(pCallDataGridUpdateRow
                           , new object[] {Label_Comment, true, _sReturnOriginal, -1});
      g.comm.IncrementalSend();
      // The parsers read _iCurrentSample to choose the PID, its byte count and its header, so it
      // is reset before the data loop and advanced after each query.
      _iCurrentSample = 0;

      // Request Data
      while (_iCurrentSample < g._PIDStrings.Length) {
        this.Dispatcher.Invoke(pCallDataGridUpdateRow
                      , new object[] {Label_Comment, false, "Query T# " + _iCurrentSample, _iCurrentSample});
        // The request is "03" followed by the PID string of the current row.
        xRequest = "03" + g._PIDStrings[_iCurrentSample];
        g.comm.DirectSend(xRequest);
        g.SendDebug("Send : " + xRequest);
        xResponce = g.GetWco().m_sReturn;
        _parseRcStatus = HandlePiDandDtC(xResponce, out _value);
        if (_parseRcStatus) {
          this.Dispatcher.Invoke(pCallDataGridUpdateRow
                        , new object[] { Label_Comment, true, _value.ToString(), _iCurrentSample });
        } else {
          this.Dispatcher.Invoke(pCallDataGridUpdateRow
                        , new object[] { Label_Comment, true, "No Data!", _iCurrentSample });
        }
        _iCurrentSample++;
      }
    }

  
    /// <summary>
    /// The worker is started from the UI thread, so this handler runs there and can set controls
    /// directly.
    /// </summary>
    private void OnWorkCompleted_BgwRefreshFreeze(object sender, RunWorkerCompletedEventArgs e) {
      Label_Comment.Content = Messages.COMMENT_DONE;
      Button_Save.IsEnabled = true;
      Button_Refresh.IsEnabled = true;
      Button_Right.IsEnabled = true;
    }

  
    private Boolean HandlePiDandDtC(String iv_sResponceLine, out double ov_value) {
      g.SendDebug("Responce = " + iv_sResponceLine);
      // NaN is the value on every false return; the caller writes "No Data!" instead of the value.
      ov_value = double.NaN;
      iv_sResponceLine = iv_sResponceLine.Trim();
      _sCurrentResponce = iv_sResponceLine;
      if (iv_sResponceLine == string.Empty) {
        g.SendDebug("String Empty");
        ov_value = double.NaN;
        return false;
      }

      if (iv_sResponceLine.Length < 8) {
        g.SendDebug("String is not long enough");
        ov_value = double.NaN;
        return false;
      }
      // The check for at least 8 chars keeps both the 5-char header slice and the slice from
      // offset 6 within bounds.
      string xReceiveHeader = iv_sResponceLine.Substring(0, 5);
      // The expected header depends on _iCurrentSample, so that index must point at the PID that
      // was just sent before this method is called.
      string xHeader = Messages.PID_FRAME_HEADER + g._PIDStrings[_iCurrentSample];
      if (xReceiveHeader != xHeader) {
        ov_value = double.NaN;
        g.SendDebug("Header mismatch");
        return false;
      }

      // Skip the first 5 characters, this is the Frame header 43 XX.
      // Extract the data from the string
      iv_sResponceLine = iv_sResponceLine.Substring(6, iv_sResponceLine.Length - 6);
      iv_sResponceLine = iv_sResponceLine.Trim();

      // The PID's byte count comes from g._PIDBits at the same index, and it must not exceed 8,
      // the size of _data.
      int xNbrofBits = g._PIDBits[_iCurrentSample];
      // The fewest chars that still hold n two-digit hex bytes split by single spaces is 3(n-1)+2.
      // For n = 2 that is 5, as in "1A F8"; anything shorter is treated as no data.
      if (iv_sResponceLine.Length < (3 * (xNbrofBits - 1)) + 2) {
        g.SendDebug("No Data Available");
        ov_value = double.NaN;
        return false;
      }

      // A PID of n bytes fills exactly 3n-1 chars as "XX XX ..."; 3n+2 or more means an extra
      // leading byte is present.
      if (iv_sResponceLine.Length >= (3 * xNbrofBits) + 2) {
        g.SendDebug("The responce is perhaps a multi-line responce");
        for (int I = 0; I < xNbrofBits; I++) {
          // When the text holds at least one byte more than the PID needs, the first byte is
          // skipped and reading starts at offset 3. For a 2-byte PID, "01 1A F8" (8 chars) yields
          // 0x1A and 0xF8.
          _data[I] = g.HexString2Int(iv_sResponceLine.Substring((3 * (I + 1)), 2));
        }
      } else {
        for (int I = 0; I < xNbrofBits; I++) {
          _data[I] = g.HexString2Int(iv_sResponceLine.Substring(3 * I, 2));
        }
      }
      
      // Compute the responce
      switch (g.HexString2Int(g._PIDStrings[_iCurrentSample])) {
        // The case labels are the decimal values of the hex PID strings, so PID "0C" lands in case
        // 12 and "2F" in case 47.
        case 4: // Engine load
          // The divisor is a double, so the fraction is kept: a byte of 128 gives 12800 / 255.0
          // = 50.2.
          ov_value = _data[0] * 100 / 255.0;
          break;
        case 5: // Engine coolant temperature
          ov_value = _data[0] - 40;
          break;
        case 6: // Short term B1
          // The result is centred on 128. A byte of 144 gives 16 * 100 / 128.0 = 12.5, and a byte
          // of 128 gives 0.
          ov_value = ((_data[0]) - 128) * 100 / 128.0;
          break;
        case 7: // Long term B1
          ov_value = ((_data[0]) - 128) * 100 / 128.0;
          break;
        case 8: // Short term B2
          ov_value = ((_data[0]) - 128) * 100 / 128.0;
          break;
        case 9: // Long term B2
          ov_value = ((_data[0]) - 128) * 100 / 128.0;
          break;
        case 10: // Fuel pressure
          ov_value = 3 * (double)(_data[0]);
          break;
        case 11: // Intake MAP
          ov_value = (double)(_data[0]);
          break;
        case 12: // Engine RPM
          // For bytes 0x1A and 0xF9 this is (26 * 256 + 249) / 4.0 = 6905 / 4.0 = 1726.25.
          ov_value = ((_data[0] * 256) + _data[1]) / 4.0;
          break;
        case 13: // Vehicle speed
          ov_value = (double)(_data[0]);
          break;
        case 14: // Timing advance
          // A byte of 133 gives 66.5 - 64 = 2.5.
          ov_value = (_data[0] / 2.0) - 64;
          break;
        case 15: // Intake air temp
          ov_value = _data[0] - 40.0;
          break;
        case 16: // MAF airflow
          // The 256.0 makes this double arithmetic, so bytes 0x01 and 0xF4 give 500 / 100.0 = 5.0
          // with no truncation.
          ov_value = ((256.0 * _data[0]) + _data[1]) / 100.0;
          break;
        case 17: // Throttle position
          ov_value = (_data[0] * 100) / 255.0;
          break;
        case 20: // O2S11
          ov_value = _data[0] * 0.005;
          break;
        case 21: // O2S12
          ov_value = _data[0] * 0.005;
          break;
        case 22: // O2S13
          ov_value = _data[0] * 0.005;
          break;
        case 23: // O2S14
          ov_value = _data[0] * 0.005;
          break;
        case 24: // O2S21
          ov_value = _data[0] * 0.005;
          break;
        case 25: // O2S22
          ov_value = _data[0] * 0.005;
          break;
        case 26: // O2S23
          ov_value = _data[0] * 0.005;
          break;
        case 27: // O2S24
          ov_value = _data[0] * 0.005;
          break;
        case 31: // Run time
          ov_value = (_data[0] * 256) + _data[1];
          break;
        case 33: // MIL distance
          ov_value = (_data[0] * 256) + _data[1];
          break;
        case 34: // Fuel Rail Gauge Pressure
          ov_value = ((_data[0] * 256) + _data[1]) * 0.079;
          break;
        case 35: // Fuel Rail Gauge Pressure
          ov_value = ((_data[0] * 256) + _data[1]) * 10.0;
          break;
        case 36: // O2S1_WR_lambda(1) V
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 37: // O2S2_WR_lambda(1) V
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 38: // O2S3_WR_lambda(1) V
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 39: // O2S4_WR_lambda(1) V
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 40: // O2S5_WR_lambda(1) V
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 41: // O2S6_WR_lambda(1) V
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 42: // O2S7_WR_lambda(1) V
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 43: // O2S8_WR_lambda(1) V
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 44: // Commanded EGR
          ov_value = (_data[0] * 100) / 255.0;
          break;
        case 45: // EGR Error
          ov_value = _data[0] * 0.78125 - 100;
          break;
        case 46: // Commanded evaporative purge
          ov_value = (_data[0] * 100) / 255.0;
          break;
        case 47: // Fuel Tank Level Input
          ov_value = (_data[0] * 100) / 255.0;
          break;
        case 49: // Distance since MIL
          ov_value = (_data[0] * 256) + _data[1];
          break;
        case 50: // Evap System Vapor Pressure
          ov_value = ((_data[0] * 256) + _data[1]) / 4.0 + 8.192;
          break;
        case 51: // Barometric Pressure
          ov_value = _data[0];
          break;
        case 52: // O2S11_WR_lambda(1) C
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 53: // O2S12_WR_lambda(1) C
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 54: // O2S13_WR_lambda(1) C
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 55: // O2S14_WR_lambda(1) C
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 56: // O2S21_WR_lambda(1) C
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 57: // O2S22_WR_lambda(1) C
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 58: // O2S23_WR_lambda(1) C
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 59: // O2S24_WR_lambda(1) C
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 60: // Catalyst temperature Bank1
          // The division comes before the offset. Bytes 0x11 and 0x95 give 4501 / 10.0 - 40 =
          // 410.1.
          ov_value = ((_data[0] * 256) + _data[1]) / 10.0 - 40;
          break;
        case 61: // Catalyst temperature Bank2
          ov_value = ((_data[0] * 256) + _data[1]) / 10.0 - 40;
          break;
        case 62: // Catalyst temperature Bank3
          ov_value = ((_data[0] * 256) + _data[1]) / 10.0 - 40;
          break;
        case 63: // Catalyst temperature Bank4
          ov_value = ((_data[0] * 256) + _data[1]) / 10.0 - 40;
          break;
        case 66: // Control Unit Voltage
          ov_value = ((_data[0] * 256) + _data[1]) / 1000.0;
          break;
        case 67: // Absolute load Value
          ov_value = ((_data[0] * 256) + _data[1]) * 100 / 255.0;
          break;
        case 68: // Fuel/Air commanded equivalence ratio
          ov_value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 69: // Relative Throttle position
          ov_value = (_data[0]) * 100 / 255.0;
          break;
        case 70: // Ambient Air Temperature
          ov_value = _data[0] - 40;
          break;
        case 71: // Absolute Throttle Position B
          ov_value = _data[0] * 100 / 255.0;
          break;
        case 72: // Absolute Throttle Position C
          ov_value = _data[0] * 100 / 255.0;
          break;
        case 73: // Absolute Throttle Position D
          ov_value = _data[0] * 100 / 255.0;
          break;
        case 74: // Absolute Throttle Position E
          ov_value = _data[0] * 100 / 255.0;
          break;
        case 75: // Absolute Throttle Position F
          ov_value = _data[0] * 100 / 255.0;
          break;
        case 76: // Cmd Throttle actuator cntrl
          ov_value = _data[0] * 100 / 255.0;
          break;
        case 77: // Engine Run time while MIL
          ov_value = (_data[0] * 256) + _data[1];
          break;
        case 80: // Cmd hybrid battery pack control
          ov_value = (_data[0] * 100 / 255.0);
          break;
        // An unlisted PID still returns true with a value of 0, so its row shows 0 rather than "No
        // Data!".
        default:
          ov_value = 0;
          break;
      }

      return true;
    }

  
    /// <summary>
    /// This overload returns nothing. It reports through the _parseRcStatus and _value fields and
    /// reads the PID from _iCurrentSample.
    /// </summary>
    private void HandleListSupportedPiDandDtC(string iv_sResponceLine) {
      g.SendDebug("Responce = " + iv_sResponceLine);
      _sCurrentResponce = iv_sResponceLine;
      if (iv_sResponceLine == string.Empty) {
        _parseRcStatus = false;
        _value = 0;
        return;
      }

      int xNbrofBits = g._PIDBits[_iCurrentSample];
      // The header is 5 chars plus 3 per data byte; shorter replies are rejected before any
      // slicing.
      int headerSize = 5 + (3 * xNbrofBits);
      if (iv_sResponceLine.Length < headerSize) {
        _parseRcStatus = false;
        _value = 0;
        return;
      }
      string xReceiveHeader = iv_sResponceLine.Substring(0, 5);
      string xHeader = Messages.PID_FRAME_HEADER + g._PIDStrings[_iCurrentSample];
      if (xReceiveHeader != xHeader) {
        _parseRcStatus = false;
        _value = 0;
        g.SendDebug("Header mismatch (list)");
        return;
      }

      // Skip the first 5 characters, this is the Frame header 43 XX.
      // Extract the data from the string
      string xResultString = iv_sResponceLine.Substring(6, iv_sResponceLine.Length - 6);
      for (int I = 0; I < xNbrofBits; I++) {
        _data[I] = g.HexString2Int(xResultString.Substring((3 * I), 2));
      }

      // Compute the responce
      int xPidScanLevel = g.HexString2Int(g._PIDStrings[_iCurrentSample]);
      switch (xPidScanLevel) {
        case 4: // Engine load
          _value = _data[0] * 100 / 255.0;
          break;
        case 5: // Engine coolant temperature
          _value = _data[0] - 40;
          break;
        case 6: // Short term B1
          _value = ((_data[0]) - 128) * 100 / 128.0;
          break;
        case 7: // Long term B1
          _value = ((_data[0]) - 128) * 100 / 128.0;
          break;
        case 8: // Short term B2
          _value = ((_data[0]) - 128) * 100 / 128.0;
          break;
        case 9: // Long term B2
          _value = ((_data[0]) - 128) * 100 / 128.0;
          break;
        case 10: // Fuel pressure
          _value = 3 * (double)(_data[0]);
          break;
        case 11: // Intake MAP
          _value = (double)(_data[0]);
          break;
        case 12: // Engine RPM
          _value = ((_data[0] * 256) + _data[1]) / 4.0;
          break;
        case 13: // Vehicle speed
          _value = (double)(_data[0]);
          break;
        case 14: // Timing advance
          _value = (_data[0] / 2.0) - 64;
          break;
        case 15: // Intake air temp
          _value = _data[0] - 40.0;
          break;
        case 16: // MAF airflow
          _value = ((256.0 * _data[0]) + _data[1]) / 100.0;
          break;
        case 17: // Throttle position
          _value = (_data[0] * 100) / 255.0;
          break;
        case 20: // O2S11
          _value = _data[0] * 0.005;
          break;
        case 21: // O2S12
          _value = _data[0] * 0.005;
          break;
        case 22: // O2S13
          _value = _data[0] * 0.005;
          break;
        case 23: // O2S14
          _value = _data[0] * 0.005;
          break;
        case 24: // O2S21
          _value = _data[0] * 0.005;
          break;
        case 25: // O2S22
          _value = _data[0] * 0.005;
          break;
        case 26: // O2S23
          _value = _data[0] * 0.005;
          break;
        case 27: // O2S24
          _value = _data[0] * 0.005;
          break;
        case 31: // Run time
          _value = (_data[0] * 256) + _data[1];
          break;
        case 33: // MIL distance
          _value = (_data[0] * 256) + _data[1];
          break;
        case 34: // Fuel Rail Gauge Pressure
          _value = ((_data[0] * 256) + _data[1]) * 0.079;
          break;
        case 35: // Fuel Rail Gauge Pressure
          _value = ((_data[0] * 256) + _data[1]) * 10.0;
          break;
        case 36: // O2S1_WR_lambda(1) V
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 37: // O2S2_WR_lambda(1) V
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 38: // O2S3_WR_lambda(1) V
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 39: // O2S4_WR_lambda(1) V
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 40: // O2S5_WR_lambda(1) V
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 41: // O2S6_WR_lambda(1) V
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 42: // O2S7_WR_lambda(1) V
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 43: // O2S8_WR_lambda(1) V
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 44: // Commanded EGR
          _value = (_data[0] * 100) / 255.0;
          break;
        case 45: // EGR Error
          _value = _data[0] * 0.78125 - 100;
          break;
        case 46: // Commanded evaporative purge
          _value = (_data[0] * 100) / 255.0;
          break;
        case 47: // Fuel Tank Level Input
          _value = (_data[0] * 100) / 255.0;
          break;
        case 49: // Distance since MIL
          _value = (_data[0] * 256) + _data[1];
          break;
        case 50: // Evap System Vapor Pressure
          _value = ((_data[0] * 256) + _data[1]) / 4.0 + 8.192;
          break;
        case 51: // Barometric Pressure
          _value = _data[0];
          break;
        case 52: // O2S11_WR_lambda(1) C
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 53: // O2S12_WR_lambda(1) C
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 54: // O2S13_WR_lambda(1) C
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 55: // O2S14_WR_lambda(1) C
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 56: // O2S21_WR_lambda(1) C
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 57: // O2S22_WR_lambda(1) C
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 58: // O2S23_WR_lambda(1) C
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 59: // O2S24_WR_lambda(1) C
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 60: // Catalyst temperature Bank1
          _value = ((_data[0] * 256) + _data[1]) / 10.0 - 40;
          break;
        case 61: // Catalyst temperature Bank2
          _value = ((_data[0] * 256) + _data[1]) / 10.0 - 40;
          break;
        case 62: // Catalyst temperature Bank3
          _value = ((_data[0] * 256) + _data[1]) / 10.0 - 40;
          break;
        case 63: // Catalyst temperature Bank4
          _value = ((_data[0] * 256) + _data[1]) / 10.0 - 40;
          break;
        case 66: // Control Unit Voltage
          _value = ((_data[0] * 256) + _data[1]) / 1000.0;
          break;
        case 67: // Absolute load Value
          _value = ((_data[0] * 256) + _data[1]) * 100 / 255.0;
          break;
        case 68: // Fuel/Air commanded equivalence ratio
          _value = ((_data[0] * 256) + _data[1]) * 3.05E-05;
          break;
        case 69: // Relative Throttle position
          _value = (_data[0]) * 100 / 255.0;
          break;
        case 70: // Ambient Air Temperature
          _value = _data[0] - 40;
          break;
        case 71: // Absolute Throttle Position B
          _value = _data[0] * 100 / 255.0;
          break;
        case 72: // Absolute Throttle Position C
          _value = _data[0] * 100 / 255.0;
          break;
        case 73: // Absolute Throttle Position D
          _value = _data[0] * 100 / 255.0;
          break;
        case 74: // Absolute Throttle Position E
          _value = _data[0] * 100 / 255.0;
          break;
        case 75: // Absolute Throttle Position F
          _value = _data[0] * 100 / 255.0;
          break;
        case 76: // Cmd Throttle actuator cntrl
          _value = _data[0] * 100 / 255.0;
          break;
        case 77: // Engine Run time while MIL
          _value = (_data[0] * 256) + _data[1];
          break;
        case 80: // Cmd hybrid battery pack control
          _value = (_data[0] * 100 / 255.0);
          break;
        default:
          _value = 0;
          break;
      }
      g.SendDebug("End of HandleListSupportedPiDandDtC");
      _parseRcStatus = true;
    }

  
    /// <summary>
    /// When pShow is false, only the label changes. When it is true, the text also goes into column
    /// 2 (the value column) of row pRow, or into the log box if pRow is negative.
    /// </summary>
    private void DataGrid_Update(Control pObject, bool pShow, string pText, int pRow) {
      Label xLabel = pObject as Label;
      if (!pShow) {
        xLabel.Content = pText;
      } else {
        xLabel.Content = "Status :" + pText;
        if (pRow >= 0) {
          DataGrid.UpdateCell(pRow, 2, pText);
        } else {
          TextBox_Log.Text = pText;
        }
      }
    }


    private void SaveToRecord_Click(object sender, RoutedEventArgs e) {
      SaveFileDialog xSfd = new SaveFileDialog();
      xSfd.Filter = Messages.CSV_EXTENSION;
      xSfd.Title = Messages.SAVE_TITTLE;
      xSfd.RestoreDirectory = true;
      bool? xDlgRes = xSfd.ShowDialog();
      bool xT = true;
      if ((xDlgRes == xT)) {
        // The file is deleted first because the writer opens in append mode, so each save starts a
        // fresh file. Deleting a file that does not exist does not throw.
        File.Delete(xSfd.FileName);
        StreamWriter xSw = new StreamWriter(xSfd.FileName, true);
        xSw.WriteLine(Messages.CSV_HEADER_SEPARATOR);
        xSw.WriteLine(Messages.CSV_HEADER_TITTLE);
        xSw.WriteLine(Messages.CSV_HEADER_COLUMN);
        xSw.WriteLine(Messages.CSV_HEADER_SEPARATOR);
        DateTime xNow = System.DateTime.Now;
        xSw.WriteLine(xNow.ToString());
        for (int I = 0; I < g._PIDStrings.Length; I++) {
          String xLine = string.Empty;
          // Character 9 is a tab, so each saved line has tab-separated cells.
          char xTab = Convert.ToChar(9);
          foreach (string xResult in DataGrid.GetSelectedRow) {
            xLine = xLine + xResult + xTab;
          }
          xSw.WriteLine(xLine);
        }
        xSw.Close();
      }
    }


    /// <summary>
    /// If SizeChanged fires before Loaded_Freeze has created DataGrid, or the size does not fit an
    /// Int16, the empty catch swallows the exception.
    /// </summary>
    private void WindowsFormsHost_Resize(object sender, SizeChangedEventArgs e) {
      try {
        DataGrid.Width = Convert.ToInt16(GridResult.ActualWidth) - 20;
        DataGrid.Height = Convert.ToInt16(GridResult.ActualHeight) - 20;
        DataGrid.ResizeColum();
      } catch {
      }
    }


    private bool HandleListSupportedPiDandDtC(string iv_sResponceLine, out string ov_responce) {
      ov_responce = string.Empty;
      // The carriage returns and the '>' prompt are turned into spaces so that Trim and the split
      // on spaces see only hex tokens.
      iv_sResponceLine = iv_sResponceLine.Replace('\r', ' ');
      iv_sResponceLine = iv_sResponceLine.Replace('>', ' ');
      iv_sResponceLine = iv_sResponceLine.Trim();
      _sCurrentResponce = iv_sResponceLine;
      if (iv_sResponceLine == string.Empty) {
        ov_responce = Messages.VALUE_TIMEOUT;
        return false;
      }


      // Any reply shorter than 11 chars after cleanup is reported as no sensor data before the
      // header is checked.
      const int m_byte = 11;

      // check the received message for basic errors
      if (iv_sResponceLine.Length < m_byte) {
        ov_responce = Messages.VALUE_NO_SENSOR_DATA;
        return false;
      }

      string xReceiveHeader = iv_sResponceLine.Substring(0, 5);
      string xHeader = Messages.PID_DTC_HEADER_SUPPORTED;
      if (xReceiveHeader != xHeader) {
        ov_responce = Messages.VALUE_NO_SENSOR_DATA;
        return false;
      }
      int[] xData;
      // Any exception while splitting or converting the tokens makes the reply count as no sensor
      // data.
      try {
        _sCurrentResponce = iv_sResponceLine.Remove(0, 5);
        _sCurrentResponce = _sCurrentResponce.Trim();
        var xOptions = StringSplitOptions.RemoveEmptyEntries;
        char[] xSeparator = { ' ' };
        string[] result = _sCurrentResponce.Split(xSeparator, xOptions);
        var xIndex = 0;
        xData = new Int32[result.Length];
        foreach (string stringValue in result) {
          xData[xIndex] = g.HexString2Int(stringValue);
          xIndex++;
        }
      } catch {
        ov_responce = Messages.VALUE_NO_SENSOR_DATA;
        return false;
      }
      // An even token count is read as code byte pairs, and only the first pair is decoded.
      if ((xData.Length % 2) == 0) {
        if (xData.Length < 2) {
          ov_responce = Messages.VALUE_TOO_SHORT;
          return false;
        }
        ov_responce = DecodeDtC(xData[0], xData[1]);
        return true;
      }
      // An odd token count is read as a leading count byte followed by pairs. Tokens "01 01 33"
      // give a count of 1 and the code from 0x01 and 0x33.
      var xNbMessage = xData[0];
      if (xData.Length < 3) {
        // A lone count byte of 0 is a valid reply that means no codes are stored, so it returns
        // true.
        if (xNbMessage == 0) {
          ov_responce = Messages.VALUE_NO_DTC_STORED;
          return true;
        } else {
          ov_responce = Messages.VALUE_TOO_SHORT;
          return false;
        }
      }
      ov_responce = DecodeDtC(xData[1], xData[2]);
      return true;
    }


    private string DecodeDtC(int iv_nByte0, int iv_nByte1) {
      int xFirstDigit = 0;
      string xDtC = string.Empty;
      // The top two bits of the first byte choose the letter, and the low six bits give the next
      // two digits. Bytes 0x01 and 0x33 give "P" + "01" + "33" = "P0133".
      xFirstDigit = (iv_nByte0 & 0xC0) >> 6;
      switch (xFirstDigit) {
        case 0:
          xDtC += "P";
          break;
        case 1:
          xDtC += "C";
          break;
        case 2:
          xDtC += "B";
          break;
        case 3:
          xDtC += "U";
          break;
      }

      xFirstDigit = iv_nByte0 & 0x3F;
      xDtC += xFirstDigit.ToString("X2");
      xDtC += iv_nByte1.ToString("X2");

      if (xDtC == "P0000") {
        xDtC = Messages.VALUE_NO_DTC_STORED;
      }
      return xDtC;
    }
  }
}
