/*
 * The window runs a loopback TCP server for one client. Each fixed-size request is decoded into
 * circulation inputs, one model step of dt is run, and a fixed-size reply goes back. The sliders
 * and the CPAP box send ventilator and heart-rate settings into Vpt, and a 100 ms timer shows
 * circulation results. Start binds and listens, and the accept callback swaps the listener for the
 * client socket. The receive callback gathers bytes until a full request arrives, then calls
 * ProcessData. The UI thread and the socket callbacks share one Vpt, and every access locks it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using VptServer.Classes;

namespace VptServer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        const Int32 communicationPort = 4507;
        /// <summary>
        /// The reply has 74 bytes: a 2-byte version followed by nine 8-byte doubles.
        /// </summary>
        const int ToVPTsystemDataSizeVersion1 = 74;
        /// <summary>
        /// The request has 75 bytes: a 2-byte version, nine 8-byte doubles and a 1-byte boolean at
        /// offset 74.
        /// </summary>
        const int FromVPTDataSizeVersion1 = 75;
        const int bufferSize = 1024;

        // Network comm stuff
        SocketPermission permission;
        Socket socketServer;
        IPEndPoint ipEndPoint;
        DispatcherTimer timer;        
        int tcpbytesReceived;
        int tcpbytesSent;
        /// <summary>
        /// This buffer gathers request bytes across partial receives. tcpbytesReceived marks how
        /// far it is filled.
        /// </summary>
        byte[] receiveBuffer;

        // model stuff;
        Vpt ExternalVptPart;

        public MainWindow()
        {
            InitializeComponent();            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timer = new DispatcherTimer();
            // The timer interval is 100 ms.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer.Tick += new EventHandler(timer_tics);         

            cpap.Text = 0.ToString();
            depth.Value = 0.5;
            frequency.Value = 0.2;
            ratio.Value = 30;

            depthnumeric.Text = Math.Round(depth.Value, 1).ToString();
            frequencynumeric.Text = Math.Round(frequency.Value, 1).ToString();
            rationumeric.Text = Math.Round(ratio.Value, 0).ToString();

            hr.Value = 72;
            hrnumeric.Text = Math.Round(hr.Value).ToString();
            status.Text = "Server has not started";

            permission = null;
            socketServer = null;
            ipEndPoint = null;
            tcpbytesReceived = 0;
            tcpbytesSent = 0;
            receiveBuffer = new byte[100];

            // The sliders above fire ValueChanged while ExternalVptPart is still null. Their
            // handler skips those calls, so the model takes its starting values here instead.
            ExternalVptPart = new Vpt { Pinsp = depth.Value, 
                                        Freq = frequency.Value,
                                        Ratio = ratio.Value
                                      };

            double p;
            if (Double.TryParse(cpap.Text, out p))
            {
                ExternalVptPart.Pvent = p;
            }

            timer.Start();
        }    

        private void start_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The server listens on the loopback address only, with a backlog of one pending
                // connection.
                ipEndPoint = new IPEndPoint(IPAddress.Loopback, communicationPort);
                permission = new SocketPermission(NetworkAccess.Accept, TransportType.Tcp, "", communicationPort);
                permission.Demand();

                socketServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socketServer.Bind(ipEndPoint);
                socketServer.Listen(1);
                AsyncCallback callback = new AsyncCallback(acceptcallback);
                // The listener is passed as async state so the callback can complete the accept on
                // it.
                socketServer.BeginAccept(callback, socketServer);

                status.Text = "Server has started - waiting for the VPT client, listening on " + ipEndPoint.Address + ":" + ipEndPoint.Port.ToString();
                startserver.IsEnabled = false;
                stopserver.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// This runs on a thread-pool thread, which is why the status update goes through the
        /// Dispatcher. The receive state is an object array holding the buffer and the socket.
        /// </summary>
        public void acceptcallback(IAsyncResult ar)
        {            
            Socket listener = null, newsocket = null;
            try
            {
                listener = (Socket)ar.AsyncState;
                newsocket = listener.EndAccept(ar);
                listener.Close();
                newsocket.NoDelay = false;
                // The listener is closed and the accepted socket replaces it in socketServer, so
                // Stop closes the client connection. Only one client is accepted per start.
                socketServer = newsocket;
                byte[] buffer = new byte[bufferSize];

                object[] obj = new object[2];
                obj[0] = buffer;
                obj[1] = newsocket;
                // The fill counters are reset so leftovers from a previous client cannot join the
                // first request.
                tcpbytesReceived = 0;
                Array.Clear(receiveBuffer, 0, receiveBuffer.Length);

                newsocket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(receivecallback), obj);

                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                    status.Text = ("VPT Client connected");
                }));

            }
            catch (ObjectDisposedException)
            {
                // Stop closed the listener before a client connected.
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        public void receivecallback(IAsyncResult ar)
        {
            try
            {
                Socket handler;
                byte[] data, buffer;
                object[] obj = (object[])ar.AsyncState;
                data = (byte[])obj[0];
                handler = (Socket)obj[1];
                // Example: a 40-byte receive followed by a 35-byte one reaches 75 bytes and
                // triggers processing.
                int nret = handler.EndReceive(ar);
                // A zero-byte receive means the peer closed the connection. No further receive is
                // posted, and the socket is closed here.
                if (nret > 0)
                {                    
                    Array.Copy(data, 0, receiveBuffer, tcpbytesReceived, nret);
                    tcpbytesReceived += nret;                    

                    if (tcpbytesReceived >= FromVPTDataSizeVersion1)
                    {
                        byte[] dataToSend = ProcessData(receiveBuffer);
                        tcpbytesSent = 0;

                        // Send may accept fewer bytes than offered, so the loop sends until all 74
                        // reply bytes are out.
                        while (tcpbytesSent < ToVPTsystemDataSizeVersion1)
                        {
                            tcpbytesSent += handler.Send(dataToSend, tcpbytesSent, dataToSend.Length - tcpbytesSent, SocketFlags.None);
                        }

                        // empty the socket queue
                        Array.Clear(receiveBuffer, 0, receiveBuffer.Length);
                        tcpbytesReceived = 0;
                        // Each posted receive gets a fresh buffer. The same state array is reused
                        // with that buffer in its first slot.
                        buffer = new byte[bufferSize];
                        obj[0] = buffer;
                        obj[1] = handler;
                        handler.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(receivecallback), obj);
                    }
                    else
                    {
                        buffer = new byte[bufferSize];
                        obj[0] = buffer;
                        obj[1] = handler;
                        handler.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(receivecallback), obj);
                    }                    
                }
                else
                {
                    handler.Close();
                }
            }
            catch (Exception e)
            {
                // Exceptions, including socket errors after Stop, surface as a message box raised
                // from the callback thread.
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// After a client connects, socketServer holds the connected socket, which is shut down
        /// before closing. A listener that never connected is only closed, so its pending accept
        /// ends with ObjectDisposedException. Close(100) allows up to 100 ms for queued data to go
        /// out.
        /// </summary>
        private void stopserver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (socketServer != null)
                {
                    if (socketServer.Connected) socketServer.Shutdown(SocketShutdown.Both);
                    socketServer.Close(100);                    
                }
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

        /// <summary>
        /// Only Enter commits a value. A parsed value from 0 to 5 inclusive is taken; anything else
        /// restores the model's current value in the box. The lock is needed because ProcessData
        /// reads Pvent on the socket thread.
        /// </summary>
        private void cpap_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        Double Pvent;                        

                        lock (ExternalVptPart)
                        {                            
                            if (Double.TryParse((sender as TextBox).Text, out Pvent))
                            {
                                if (Pvent >= 0 && Pvent <= 5.0)
                                {
                                    ExternalVptPart.Pvent = Pvent;
                                }
                                else
                                {
                                    cpap.Text = ExternalVptPart.Pvent.ToString();
                                }
                            }
                            else
                            {
                                cpap.Text = ExternalVptPart.Pvent.ToString(); // rolling back previous value
                            }
                        }
                    }
                    break;
            }
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider s = sender as Slider;
            if (ExternalVptPart != null)
            {
                lock (ExternalVptPart)
                {
                    // The cases match the slider names in the XAML, so renaming a slider means
                    // changing its case here.
                    switch (s.Name)
                    {
                        case "depth":
                            {
                                ExternalVptPart.Pinsp = s.Value;
                                depthnumeric.Text = Math.Round(s.Value, 2).ToString();
                            }
                            break;
                        case "frequency":
                            {
                                ExternalVptPart.Freq = s.Value;
                                frequencynumeric.Text = Math.Round(s.Value, 2).ToString();
                            }
                            break;
                        case "ratio":
                            {
                                ExternalVptPart.Ratio = s.Value;
                                rationumeric.Text = Math.Round(s.Value, 0).ToString();
                            }
                            break;
                        case "hr":
                            {
                                ExternalVptPart.VptExtCirculation.HR = s.Value;
                                hrnumeric.Text = Math.Round(s.Value, 0).ToString();
                            }
                            break;
                    }
                }
            }
        }        

        /// <summary>
        /// Reading under the lock keeps a model step on the socket thread from running between
        /// these reads. "0.#" shows at most one decimal place.
        /// </summary>
        private void timer_tics(object obj, EventArgs args)
        {
            if (ExternalVptPart != null)
            {
                lock (ExternalVptPart)
                {                    
                    VirtualPatientHeartSystemicCirculationExternalModel part = ExternalVptPart.VptExtCirculation;
                    bpnumeric.Text = "BP " + Math.Round(part.BPsys) + "/" + Math.Round(part.BPdias) + " (" + Math.Round(part.BPmean) + ") [mmHg]";
                    conumeric.Text = "CO " + String.Format("{0:0.#}", part.CO) + " [l/min]";
                    po2numeric.Text = "PO2 " + String.Format("{0:0.#}", part.PaO2) + "/" + String.Format("{0:0.#}", part.PvO2) + " [kPa]";
                    pco2numeric.Text = "PCO2 " + String.Format("{0:0.#}", part.PaCO2) + "/" + String.Format("{0:0.#}", part.PvCO2) + " [kPa]";
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (timer.IsEnabled) timer.Stop();
            // The Stop handler is reused with null arguments; it does not use either of them.
            stopserver_Click(null,null); // close the server
        }

        /// <summary>
        /// Each call advances both the breathing waveform and the circulation by one dt, so model
        /// time is paced by client requests. BitConverter uses the machine's byte order for both
        /// decoding and encoding. If the version is not 1, the request fields are ignored and the
        /// step runs on the previous inputs.
        /// </summary>
        private byte[] ProcessData(byte[] receiveddata)
        {
            ushort version;
            byte[] data = new byte[ToVPTsystemDataSizeVersion1];
           
            lock (ExternalVptPart)
            {
                // Request layout: the version at offset 0, eight doubles at offsets 2 to 58 step
                // 8, and the gasexecute flag at offset 74.
                version = BitConverter.ToUInt16(receiveddata, 0);
                if (version == 1)
                {
                    ExternalVptPart.VptExtCirculation.commonData.dVla = BitConverter.ToDouble(receiveddata, 2);
                    ExternalVptPart.VptExtCirculation.commonData.Pap = BitConverter.ToDouble(receiveddata, 10);
                    ExternalVptPart.VptExtCirculation.commonData.Vap = BitConverter.ToDouble(receiveddata, 18);
                    ExternalVptPart.VptExtCirculation.commonData.Vpulm = BitConverter.ToDouble(receiveddata, 26);
                    ExternalVptPart.VptExtCirculation.commonData.Pt = BitConverter.ToDouble(receiveddata, 34);
                    ExternalVptPart.VptExtCirculation.commonData.ConAP[(int)Gas.oxygen] = BitConverter.ToDouble(receiveddata, 42);
                    ExternalVptPart.VptExtCirculation.commonData.ConAP[(int)Gas.carbondioxide] = BitConverter.ToDouble(receiveddata, 50);
                    ExternalVptPart.VptExtCirculation.commonData.dGasLA[(int)Gas.oxygen] = BitConverter.ToDouble(receiveddata, 58);
                    ExternalVptPart.VptExtCirculation.commonData.dGasLA[(int)Gas.carbondioxide] = BitConverter.ToDouble(receiveddata, 66);
                    ExternalVptPart.VptExtCirculation.commonData.gasexecute = BitConverter.ToBoolean(receiveddata, 74);
                }

                // Reply layout: the Vpt version at 0, Pvent at 2 and Psb at 10. The circulation
                // outputs follow at offsets 18 to 66 step 8.
                BitConverter.GetBytes(ExternalVptPart.Version).CopyTo(data, 0);

                BitConverter.GetBytes(ExternalVptPart.GeneratePventSample()).CopyTo(data, 2);
                BitConverter.GetBytes(ExternalVptPart.GeneratePsbSample()).CopyTo(data, 10);

                // PrepareToSimulate must come before the iteration so it works with the increments
                // just decoded. The outputs below are read only after the step has run.
                ExternalVptPart.VptExtCirculation.PrepareToSimulate();
                ExternalVptPart.VptExtCirculation.SimulateOneIterationExternalCirculation(ExternalVptPart.dt);

                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.Pla).CopyTo(data, 18);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.Vla).CopyTo(data, 26);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.dVap).CopyTo(data, 34);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.ConLA[(int)Gas.oxygen]).CopyTo(data, 42);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.ConLA[(int)Gas.carbondioxide]).CopyTo(data, 50);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.dGasAP[(int)Gas.oxygen]).CopyTo(data, 58);
                BitConverter.GetBytes(ExternalVptPart.VptExtCirculation.commonData.dGasAP[(int)Gas.carbondioxide]).CopyTo(data, 66);
            }
            return data;
        }        
    }    
}
