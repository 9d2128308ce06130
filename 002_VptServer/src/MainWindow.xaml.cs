/*
 * Runs a window that sets breathing and heart-rate inputs and serves one TCP client on the
 * loopback address. Start binds and listens; the accept callback replaces the listener with the
 * connected socket. The receive callback then collects 75-byte requests, hands each to
 * ProcessData, sends a 74-byte reply and re-arms itself. ProcessData decodes the request into the
 * circulation data, samples Pvent and Psb, runs one model step and encodes the results. The input
 * handlers, the 100 ms readout timer and ProcessData, which runs on socket callback threads, all
 * lock the Vpt instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using VptServer.Classes;



namespace VptServer
{
    public partial class MainWindow : Window
    {
        #region PRIVATE FIELD
        /// <summary>
        /// Port the listener binds on the loopback address.
        /// </summary>
        private const int communicationPort = 4507;
        /// <summary>
        /// Reply length: a 2-byte version plus nine 8-byte doubles, 2 + 9*8 = 74.
        /// </summary>
        private const int ToVPTsystemDataSizeVersion1 = 74;
        /// <summary>
        /// Request length: the version, nine doubles and a 1-byte gasexecute flag at offset 74.
        /// </summary>
        private const int FromVPTDataSizeVersion1 = ToVPTsystemDataSizeVersion1 + 1;
        /// <summary>
        /// Size of each buffer handed to BeginReceive.
        /// </summary>
        private const int bufferSize = 1024;
        SocketPermission permission;
        Socket socketServer;
        IPEndPoint ipEndPoint;
        DispatcherTimer timer;
        /// <summary>
        /// Count of request bytes collected so far in the receiveBuffer field.
        /// </summary>
        int tcpbytesReceived;
        int tcpbytesSent;
        byte[] receiveBuffer;

        /// <summary>
        /// Shared model, also used as the lock object by the input handlers, the timer and
        /// ProcessData.
        /// </summary>
        Vpt ExternalVptPart;


        #endregion
        #region CONSTRUCTOR
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timer = new DispatcherTimer();
            // Readouts refresh every 100 ms.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer.Tick += new EventHandler(timer_tics);

            cpap.Text = 0.ToString();
            // If slider_ValueChanged runs for these assignments, ExternalVptPart is still null and
            // it does nothing, so the model receives these values only through the assignments
            // below.
            depth.Value = 0.5;
            frequency.Value = 0.2;
            ratio.Value = 30;
            hr.Value = 72;

            // Initial labels round to one decimal, while slider_ValueChanged later rounds depth
            // and frequency to two.
            depthnumeric.Text = Math.Round(depth.Value, 1).ToString();
            frequencynumeric.Text = Math.Round(frequency.Value, 1).ToString();
            rationumeric.Text = Math.Round(ratio.Value, 0).ToString();
            hrnumeric.Text = Math.Round(hr.Value).ToString();

            status.Text = "Server has not started";


            permission = null;
            socketServer = null;
            ipEndPoint = null;

            tcpbytesReceived = 0;
            tcpbytesSent = 0;

            // Accumulates one 75-byte request across reads and is cleared after each one.
            receiveBuffer = new byte[100];

            {   // initialize VPT part
                ExternalVptPart = new Vpt();
                ExternalVptPart.Pinsp = depth.Value;
                ExternalVptPart.Freq = frequency.Value;
                ExternalVptPart.Ratio = ratio.Value;

                double v;
                // Pvent keeps its default of 0 if the text does not parse.
                if (Double.TryParse(cpap.Text, out v)) ExternalVptPart.Pvent = v;
            }

            timer.Start();
        }

        #endregion
        #region MEMBER FUNCTION
        private void start_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loopback only, so only clients on the same machine can connect.
                ipEndPoint = new IPEndPoint(IPAddress.Loopback, communicationPort);
                permission = new SocketPermission(NetworkAccess.Accept, TransportType.Tcp, "", communicationPort);
                // Demand throws if accepting TCP connections on this port is not permitted, and
                // the catch below shows the error.
                permission.Demand();

                socketServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socketServer.Bind(ipEndPoint);
                // Backlog of one; once a client connects the listener is closed, so only that
                // client is served.
                socketServer.Listen(1);

                AsyncCallback callbackAfterAccept = new AsyncCallback(acceptcallback);
                // The listener travels as the async state so acceptcallback can end the accept on
                // it.
                socketServer.BeginAccept(callbackAfterAccept, socketServer);

                status.Text = "Server has started - waiting for the VPT client, listening on " + ipEndPoint.Address + ":" + ipEndPoint.Port;

                // Start stays disabled until Stop, so a second bind on the same port is not
                // attempted.
                startserver.IsEnabled = false;
                stopserver.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        public void acceptcallback(IAsyncResult ar)
        {
            // Runs off the UI thread, which is why the status text is set through the Dispatcher
            // below.
            Socket temp_serverSock = null;
            Socket connectedSock = null;

            try
            {
                temp_serverSock = (Socket)ar.AsyncState;
                connectedSock = temp_serverSock.EndAccept(ar);
                temp_serverSock.Close();
                // NoDelay false keeps Nagle's algorithm on, so small writes may be coalesced
                // before sending.
                connectedSock.NoDelay = false;
                // The listener is closed and replaced by the connected socket, so Stop closes the
                // client connection and no further accept is posted.
                socketServer = connectedSock;

                // バッファを作成
                byte[] receiveBuffer = new byte[bufferSize];
                // This local 1024-byte buffer receives each read and shadows the receiveBuffer
                // field, which accumulates the request; buffer and socket travel together as the
                // receive state.
                object[] receiveObj = new object[2] { receiveBuffer, connectedSock };

                // A new session starts with an empty accumulator and a zero count.
                tcpbytesReceived = 0;
                Array.Clear(this.receiveBuffer, 0, this.receiveBuffer.Length);
                connectedSock.BeginReceive(receiveBuffer, 0, receiveBuffer.Length,
                    SocketFlags.None, new AsyncCallback(receivecallback), receiveObj);
                this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new ThreadStart(delegate ()
                {
                    status.Text = "VPT Client connected";
                })
              );
            }
            catch (ObjectDisposedException)
            {
                // Stop closed the listener before a client connected.
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Collects bytes until a full request frame is present, answers it synchronously, and
        /// re-arms the receive. When EndReceive returns 0, no new receive is posted and the socket is
        /// closed, which ends the session.
        /// </summary>
        public void receivecallback(IAsyncResult ar)
        {
            try
            {
                byte[] receiveBuffer;
                // The state array holds the read buffer and the connected socket, in the order
                // acceptcallback packed them.
                object[] receiveObj = (object[])ar.AsyncState;
                receiveBuffer = (byte[])receiveObj[0];
                Socket connectedSock = (Socket)receiveObj[1];
                

                // 受信サイズを取得し、0より大きい場合は処理
                int readBytes = connectedSock.EndReceive(ar);
                if (readBytes > 0)
                {
                    // Appends the read at the current fill position: a request arriving as 40 then
                    // 35 bytes is copied to offsets 0 and 40, reaching 75 and triggering
                    // processing.
                    Array.Copy(receiveBuffer, 0, this.receiveBuffer, tcpbytesReceived, readBytes);
                    tcpbytesReceived += readBytes;

                    // A shorter count waits for another read before anything is answered.
                    if (tcpbytesReceived >= FromVPTDataSizeVersion1)
                    {
                        byte[] sendBuffer = ProcessData(this.receiveBuffer);

                        tcpbytesSent = 0;
                        do
                        {
                            // Send may accept fewer bytes than asked, so the loop resumes at
                            // tcpbytesSent until all 74 reply bytes are out; the reply is sent
                            // synchronously on this callback thread.
                            tcpbytesSent += connectedSock.Send(sendBuffer, tcpbytesSent, sendBuffer.Length - tcpbytesSent, SocketFlags.None);
                        } while (tcpbytesSent < ToVPTsystemDataSizeVersion1);

                        // Accumulator and count are reset before the next receive, so the next
                        // request starts at offset 0.
                        Array.Clear(this.receiveBuffer, 0, this.receiveBuffer.Length);
                        tcpbytesReceived = 0;

                        // Each re-armed receive gets a fresh buffer but reuses the same state
                        // array.
                        receiveBuffer = new byte[bufferSize];
                        receiveObj[0] = receiveBuffer;
                        receiveObj[1] = connectedSock;

                        connectedSock.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None,
                            new AsyncCallback(receivecallback), receiveObj);
                    }
                    else
                    {
                        receiveBuffer = new byte[bufferSize];
                        receiveObj[0] = receiveBuffer;
                        receiveObj[1] = connectedSock;

                        connectedSock.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None,
                            new AsyncCallback(receivecallback), receiveObj);
                    }


                }
                else
                {
                    connectedSock.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        private void stopserver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ソケットを閉じる（接続があれば先に通信を終了）
                if (socketServer != null)
                {
                    // socketServer is the listener before a client connects and the client socket
                    // afterwards; Shutdown is attempted only on a connected socket.
                    if (socketServer.Connected) socketServer.Shutdown(SocketShutdown.Both);
                    // Closing with a timeout lets queued data be sent before the socket is
                    // released.
                    socketServer.Close(100);
                }

                // Clearing the field makes a second Stop, such as the one from Window_Closing, do
                // nothing to the socket.
                socketServer = null;

                startserver.IsEnabled = true;
                stopserver.IsEnabled = false;

                status.Text = "Server has stopped";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void cpap_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Only Return commits the entry; other keys just edit the text.
                case System.Windows.Input.Key.Return:
                    {
                        double v;
                        // Locked because ProcessData reads Pvent on the socket callback thread.
                        lock (ExternalVptPart)
                        {
                            if (Double.TryParse((sender as TextBox).Text, out v))
                            {
                                // Accepts 0 to 5 inclusive; out-of-range or unparsable entries
                                // restore the box to the current Pvent, so typing 7 while Pvent is
                                // 0 puts 0 back.
                                if (v >= 0 && v <= 5)
                                {
                                    ExternalVptPart.Pvent = v;
                                }
                                else
                                {
                                    cpap.Text = ExternalVptPart.Pvent.ToString();
                                }
                            }
                            else
                            {
                                cpap.Text = ExternalVptPart.Pvent.ToString();
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Null until Window_Loaded creates the model, so value changes before that are
            // ignored.
            if (ExternalVptPart != null)
            {
                Slider slider = (sender as Slider);
                lock (ExternalVptPart)
                {
                    // Dispatches on the slider's control name; an unknown name changes nothing.
                    switch (slider.Name)
                    {
                        case "depth":
                            ExternalVptPart.Pinsp = slider.Value;
                            depthnumeric.Text = Math.Round(slider.Value, 2).ToString();
                            break;
                        case "frequency":
                            ExternalVptPart.Freq = slider.Value;
                            frequencynumeric.Text = Math.Round(slider.Value, 2).ToString();
                            break;
                        case "ratio":
                            ExternalVptPart.Ratio = slider.Value;
                            rationumeric.Text = Math.Round(slider.Value, 0).ToString();
                            break;
                        case "hr":
                            // Heart rate goes straight to the circulation model rather than to the
                            // breathing settings.
                            ExternalVptPart.VptExtCirculation.HR = slider.Value;
                            hrnumeric.Text = Math.Round(slider.Value, 0).ToString();
                            break;
                        default:
                            break;
                    }
                }
            }

        }
        #endregion
        #region TIMER FUNCTION
        private void timer_tics(Object obj, EventArgs args)
        {
            // Runs on the UI thread, so the text is set directly; the lock keeps the readouts from
            // being read while ProcessData is mid-step.
            if (ExternalVptPart != null)
            {
                VirtualPatientHeartSystemicCirculationExternalModel part;
                lock (ExternalVptPart)
                {
                    part = ExternalVptPart.VptExtCirculation;
                    bpnumeric.Text = "BP " + Math.Round(part.BPsys) + "/" + Math.Round(part.BPdias) + " (" + Math.Round(part.BPmean) + ") [mmHg]";
                    // CO and the gas pressures show at most one decimal, so 5.04 appears as 5 and
                    // 5.06 as 5.1.
                    conumeric.Text = "CO " + String.Format("{0:0.#}", part.CO) + " [l/min]";
                    po2numeric.Text = "PO2 " + String.Format("{0:0.#}", part.PaO2) + "/" + String.Format("{0:0.#}", part.PvO2) + " [kPa]";
                    pco2numeric.Text = "PCO2 " + String.Format("{0:0.#}", part.PaCO2) + "/" + String.Format("{0:0.#}", part.PvCO2) + " [kPa]";
                }
            }
        }
        #endregion
        #region EVENT HANDLERS
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the readout timer, then reuses Stop's handler, which ignores its sender and
            // arguments, to close the socket.
            if (timer.IsEnabled) timer.Stop();
            stopserver_Click(null, null);
        }
        #endregion

        private byte[] ProcessData(byte[] receiveddata)
        {
            // The whole decode, step and encode runs under the lock, so UI changes cannot
            // interleave with one request.
            byte[] senddata = new byte[ToVPTsystemDataSizeVersion1];
            lock (ExternalVptPart)
            {
                // Offsets are in bytes and values use BitConverter's host byte order, so the
                // client must lay out its frame the same way.
                UInt16 version = BitConverter.ToUInt16(receiveddata, 0);
                // A version other than 1 skips decoding: the model keeps the previous inputs but
                // is still sampled and stepped.
                if (version == 1)
                {
                    //入ってきたサーバーのデータ解析
                    //測定データを模型である変数に格納
                    ExternalVptPart.VptExtCirculation.commonData.dVla = BitConverter.ToDouble(receiveddata, 2);
                    ExternalVptPart.VptExtCirculation.commonData.Pap = BitConverter.ToDouble(receiveddata, 10);
                    ExternalVptPart.VptExtCirculation.commonData.Vap = BitConverter.ToDouble(receiveddata, 18);
                    ExternalVptPart.VptExtCirculation.commonData.Vpulm = BitConverter.ToDouble(receiveddata, 26);
                    ExternalVptPart.VptExtCirculation.commonData.Pt = BitConverter.ToDouble(receiveddata, 34);
                    ExternalVptPart.VptExtCirculation.commonData.ConAP[(int)Gas.oxygen] = BitConverter.ToDouble(receiveddata, 42);
                    ExternalVptPart.VptExtCirculation.commonData.ConAP[(int)Gas.carbondioxide] = BitConverter.ToDouble(receiveddata, 50);
                    ExternalVptPart.VptExtCirculation.commonData.dGasLA[(int)Gas.oxygen] = BitConverter.ToDouble(receiveddata, 58);
                    ExternalVptPart.VptExtCirculation.commonData.dGasLA[(int)Gas.carbondioxide] = BitConverter.ToDouble(receiveddata, 66);
                    // gasexecute is the single byte at offset 74, the 75th request byte, and it
                    // decides whether PrepareToSimulate updates ConLA.
                    ExternalVptPart.VptExtCirculation.commonData.gasexecute = BitConverter.ToBoolean(receiveddata, 74);
                }

                // The reply starts with the version at 0, then Pvent at 2 and Psb at 10, both
                // sampled before the step; each Psb call advances the waveform clock by dt.
                BitConverter.GetBytes(ExternalVptPart.Version).CopyTo(senddata, 0);
                BitConverter.GetBytes(ExternalVptPart.GeneratePventSample()).CopyTo(senddata, 2);
                BitConverter.GetBytes(ExternalVptPart.GeneratePsbSample()).CopyTo(senddata, 10);

                //"受信した値で模型を動かす"
                ExternalVptPart.VptExtCirculation.PrepareToSimulate();
                // PrepareToSimulate comes first so the received dVla and dGasLA are folded into
                // the left atrium before the one-dt step.
                ExternalVptPart.VptExtCirculation.SimulateOneIterationExternalCirculation(ExternalVptPart.dt);

                //出力の必要な値の模型からの計算
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.Pla).CopyTo(senddata, 18);
                // Outputs after the step fill offsets 18 through 66 in 8-byte steps, ending
                // exactly at the 74-byte reply length.
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.Vla).CopyTo(senddata, 26);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.dVap).CopyTo(senddata, 34);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.ConLA[(int)Gas.oxygen]).CopyTo(senddata, 42);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.ConLA[(int)Gas.carbondioxide]).CopyTo(senddata, 50);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.dGasAP[(int)Gas.oxygen]).CopyTo(senddata, 58);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.dGasAP[(int)Gas.carbondioxide]).CopyTo(senddata, 66);
            }
            return senddata;
        }
    }
}
