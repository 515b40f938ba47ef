/*
 * Polls a LoRa network server over a WebSocket for stored radio markers and writes decoded
 * parameter values into archives. Readed is a long loop gated by State; for each config that is
 * due and inside its time window it walks the config's lacking archives, opening or reopening the
 * one shared socket as needed. For each archive it requests data from just after the newest known
 * record up to now, joins the reply frames, splits the status part ending in 0x03 from the archive
 * JSON, and decodes each marker record by turning its hex payload into bytes, parsing it as a
 * Pulsar marker and checking prototype, device model and parameter before sending the value. A
 * failed check writes a value with a quality code instead, and a failed connection marks every
 * remaining archive of the config. One archive is asked again while replies keep bringing markers.
 */
using BDConfigTepl;
using BDConfigTepl.PropertysDevices;
using Logging;
using PulsarWork;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using LoraOrion;
using DeviceWork;
using DeviceWork.CustomTransmitter;
using System.Web;
using static LoraOrion.LoraOrion_Response_connected;

namespace ReaderTepl
{
    public class LoraOrionConnectRead : ConnectRead
    {
        /// <summary>
        /// Quality code for a good connection; it also replaces the not-available code on read
        /// values.
        /// </summary>
        private const int QualityGood = 192;
        /// <summary>
        /// Quality code written when a reply cannot be used for an archive; an archive whose last
        /// value carries it is skipped, and its repeat loop stops.
        /// </summary>
        private const int QualityOperation = 4;
        /// <summary>
        /// Quality code written to every remaining archive of a config when the WebSocket
        /// connection is not established as good.
        /// </summary>
        private const int QualitySessionInterrupted = 8;
        /// <summary>
        /// Quality a marker field may report; it is turned into QualityGood with a null value
        /// before saving.
        /// </summary>
        private const int QualityLoraNotAvailable = 20000;
        /// <summary>
        /// Only data records with this message type are parsed as radio markers; every record, of
        /// any type, still advances the stored record time.
        /// </summary>
        private const int RadioMarkerType = 4;
        /// <summary>
        /// Archive type codes that set how far past the last saved record the next request starts;
        /// an unknown type starts at the current time.
        /// </summary>
        private const int ArchiveType1Hour = 1;
        private const int ArchiveType1Day = 2;
        private const int ArchiveType1Minute = 3;
        private const int ArchiveType30Min = 4;

        /// <summary>
        /// The one WebSocket shared by every config and archive of this reader; it is replaced by a
        /// new instance once it is aborted or closed.
        /// </summary>
        private ClientWebSocket _wC;
        /// <summary>
        /// A default token, which never signals cancellation; it is passed only to ConnectAsync.
        /// </summary>
        private CancellationToken _cancellationToken;
        private DateTime _dateRequest;

        public LoraOrionConnectRead(DirectReador reador) :
            base(reador)
        {
            _wC = new ClientWebSocket();
            _cancellationToken = new CancellationToken();
        }

        /// <summary>
        /// Возвращает конфигурацию соединения WEB Сокет
        /// </summary>
        /// <param name="configInfo">Информация </param>
        public override ConfigConnectRead NewConfig(object configInfo,  ConnectConfigNode connectConfNode)
        {
            // A base ConfigConnectRead is enough here; adding it to _configs lets Readed pick it
            // up through GetNextConfigConnectRead.
            ConfigConnectRead configConnect;
            configConnect = new ConfigConnectRead(configInfo, connectConfNode);
            _configs.Add(configConnect);
            return configConnect;
        }
        /// <summary>
      /// Возвращает ответ для читки
         /// </summary>
        private string GetResponse()
        {
            var bytes = new ArraySegment<Byte>(new byte[1024]);
            // Waits with no timeout for one receive of up to 1024 bytes.
            _wC.ReceiveAsync(bytes, CancellationToken.None).Wait();

            return Encoding.UTF8.GetString(bytes.Array!, 0, bytes.Count);
        }


        /// <summary>
        /// Преобразует HEX-строку в буфер с контрольной суммой
        /// </summary>
        private byte[] GetResponse( string data)
        {
            // Room for one byte per hex pair, plus two checksum bytes and two trailing bytes that
            // stay zero. For "0A0B0C" the array has 3 + 4 = 7 bytes: 0A 0B 0C, the checksum at
            // indexes 3 and 4, then 0 0.
            var sendAddrr = new byte[data.Length / 2 +  2 + 2];

            for (var i = 0; i < data.Length; i += 2)
            {
                var byteToken = data.Substring(i, 2);
                try
                {
                    sendAddrr[i / 2] = Convert.ToByte(byteToken, (int) 16);
                }
                catch
                {
                    // A pair that is not hex is logged and its byte is left at zero; conversion
                    // goes on with the next pair.
                    Logger.Warn(ReaderTeplText.WebSocket_FormatError + data);
                }
            }
            // The checksum covers only the data bytes and is written directly after them.
            Array.Copy(PulsarM2.Checksum(sendAddrr, sendAddrr.Length - 2 -  2), 0, sendAddrr, sendAddrr.Length- 2-  2, 2);

            return sendAddrr;
        }

        public override void Readed()
        {
            // Records when this read loop started.
            _dateRequest = System.DateTime.Now;

            // False until the first pass, so the first check of a working state does not wait.
            bool firsRead = false;
            ConfigConnectRead? conf;
            while (true)
            {
                // The reader's state gates each pass: Processing and StandBy go on to poll,
                // NotReady and Norm wait a second and check again, and any other state ends
                // Readed.
                switch (State)
                {
                    case StateConnectRead.Processing:
                    case StateConnectRead.StandBy:
                        // After the first pass each pass pauses 100 ms, so the loop does not spin
                        // while nothing is due.
                        if (firsRead)
                        {
                            Thread.Sleep(100);
                        }
                        break;
                    case  StateConnectRead.NotReady or StateConnectRead.Norm:
                        Thread.Sleep(1000);
                        continue;
                    default:
                        return;
                }

                firsRead = true;
 
                // With no configs the loop only keeps pausing and checking the state.
                if (_configs.Count > 0)
                {
                    conf = GetNextConfigConnectRead();

                    // When no config is ready, the pause is dropped for the next pass.
                    if (conf == null)
                    {
                        firsRead = false;
                        continue;
                    }
                    
                    // A config is read only when it is due and inside its time window; otherwise
                    // the pass ends with no work.
                    if (conf.IsTimeForRead())
                    {
                        if (conf.IsTimeWindow)
                        {
                            var uri = new Uri(conf.ConnectConfNode!.Lora_Orion_Net_point);
                            // The query part starting at the parameters label holds the
                            // application id sent with every data request. Without the label the
                            // parsed collection is empty and appId becomes null, since
                            // NameValueCollection returns null for a missing key.
                            int index = conf.ConnectConfNode!.Lora_Orion_Net_point.IndexOf(LoraOrion_AuthentificationJWT.ParametrsLabel);
                            NameValueCollection queryParams = HttpUtility.ParseQueryString(index >= 0 ? conf.ConnectConfNode!.Lora_Orion_Net_point.Substring(index) : string.Empty);

                            string appId = string.Empty;
                            try
                            {
                                appId = queryParams[LoraOrion_AuthentificationJWT.AppId];
                            }
                            catch  {
                            }
                        
                            try
                            {
                                // GetNextArhLacking hands out this config's archives one at a time
                                // and returns null when none are left, which ends the walk.
                                ConfigConnectRead.TaskArhLacking? arh = conf.GetNextArhLacking();

                                // An archive is passed over when its last exchange is more recent
                                // than TimeOutAfter seconds, or when its last value carries
                                // QualityOperation, which the failures below write.
                                while (arh != null)
                                {
                                    // Технологический сигнал и лишние параметры не читаем
                                    if (arh.LastTransactionSeconds < conf.ConnectConfNode!.TimeOutAfter || (arh.LastParamValue != null && arh.LastParamValue.Qualit == QualityOperation))
                                    {
                                        // A skipped archive moves on at once, without touching the
                                        // socket.
                                        arh = arh = conf.GetNextArhLacking();
                                        continue;
                                    }

                                    int markersCount;
                                    // One archive may be asked several times: the loop repeats
                                    // while the last reply produced at least one marker and the
                                    // archive's last value is not QualityOperation, so each pass
                                    // requests the span after the newest record seen.
                                    do
                                    {
                                        arh.Executing = true;
                                        markersCount = 0;

                                        // A dead socket cannot reconnect, so it is closed as far
                                        // as possible, each step waited on for up to 100 ms with
                                        // errors ignored, then disposed and replaced. The new
                                        // socket starts unconnected and takes the connect branch
                                        // below.
                                        if (_wC.State == WebSocketState.Aborted ||
                                            _wC.State == WebSocketState.CloseReceived ||
                                            _wC.State == WebSocketState.Closed)
                                        {
                                            try
                                            {
                                                _wC.CloseOutputAsync(WebSocketCloseStatus.Empty, string.Empty, CancellationToken.None).Wait(100);
                                            }
                                            catch { }
                                            try
                                            {
                                                _wC.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(100);
                                            }
                                            catch { }
                                            _wC.Dispose();
                                            _wC = new ClientWebSocket();
                                        }

                                        // An open socket runs a data request. Otherwise the else
                                        // branch connects; markersCount stays 0, so the inner loop
                                        // ends and this archive is not queried on this pass.
                                        if ( _wC.State == WebSocketState.Open)
                                        {
                                            DateTime searhdata;
                                            // The request starts one second after the later of the
                                            // last saved date and the archive start, plus one
                                            // archive period. For an hourly archive last saved at
                                            // 10:00:00, it starts at 11:00:01.
                                            if (arh.LastSuccessDate < arh.DateStart)
                                            {
                                                searhdata = arh.DateStart;
                                            }
                                            else
                                            {
                                                searhdata = arh.LastSuccessDate;
                                            }
                                            searhdata = searhdata.AddSeconds(1);
                                            switch (arh.ArchiveType)
                                            {
                                                case ArchiveType30Min:
                                                    searhdata = searhdata.AddMinutes(30);
                                                    break;
                                                case ArchiveType1Hour:
                                                    searhdata = searhdata.AddHours(1);
                                                    break;
                                                case ArchiveType1Day:
                                                    searhdata = searhdata.AddDays(1);
                                                    break;
                                                case ArchiveType1Minute:
                                                    searhdata = searhdata.AddMinutes(1);
                                                    break;
                                                default:
                                                    // Unknown archive types ask only from the current
                                                    // moment.
                                                    searhdata = DateTime.Now;
                                                    break;
                                            }

                                            // Tag holds the time of the newest record taken from
                                            // an earlier reply. When it is later than the computed
                                            // start it wins, plus one second, so records already
                                            // handled are not asked for again: a Tag of 11:30:00
                                            // moves the start to 11:30:01.
                                            if (arh.Tag != null)
                                            {
                                                DateTime dateLoraOrion = System.Convert.ToDateTime(arh.Tag);
                                                if (dateLoraOrion > searhdata)
                                                {
                                                    searhdata = dateLoraOrion;
                                                    searhdata = searhdata.AddSeconds(1);
                                                }    
                                            }

                                            DateTime dateValid = DateTime.Now;
                                            List<byte> bytesFrame = new ();
                                            Task<WebSocketReceiveResult> receiveResult;
                                            // The request is built from the start date and the
                                            // current time, and it names the device by the LoRa id
                                            // from its device properties.
                                            LoraOrion_GetData loraSend = new LoraOrion_GetData(searhdata, dateValid);
                                            loraSend.devEui = arh!.Info!.Device!.PropertyDevice[PropertyDevBase.enAdditionPropDev.Radiomodule_LORA_ID].StringValue!;
                                            loraSend.appId = appId;
                                            var bufferSend = new ArraySegment<Byte>(Encoding.UTF8.GetBytes(loraSend.ToString()!));
                                            Logger.Debug(ReaderTeplText.Log_LoraWebsocketSend + loraSend.ToString());
                                            History.Debug(ReaderTeplText.Log_LoraWebsocketSend + loraSend.ToString());
                                            // The send is waited on for at most TimeOutAnswer, and
                                            // whether it finished in time is not checked.
                                            _wC.SendAsync(bufferSend, WebSocketMessageType.Text, true, CancellationToken.None).Wait(conf.ConnectConfNode.TimeOutAnswer);

                                            bytesFrame.Clear();
                                            // A message can arrive in several frames; they are
                                            // joined until the end of message. Each frame is
                                            // waited on up to the answer timeout; then the socket
                                            // is aborted and the next archive opens it again.
                                            do
                                            {
                                                var receivBuffer = new ArraySegment<Byte>(new byte[1024]);
                                                receiveResult = _wC.ReceiveAsync(receivBuffer, CancellationToken.None);
                                                try
                                                {
                                                    if (!receiveResult.Wait(conf.ConnectConfNode.TimeOutAnswer))
                                                    {
                                                        _wC.Abort();
                                                        break;
                                                    }
                                                    // Only the received count of each 1024-byte buffer
                                                    // is kept, so the frames join with no padding.
                                                    bytesFrame.AddRange(receivBuffer.Take(receiveResult.Result.Count));
                                                }
                                                catch (Exception)
                                                {
                                                    // A faulted receive stops collection, and whatever
                                                    // arrived so far is decoded.
                                                    break;

                                                };
                                            } while (!receiveResult.Result.EndOfMessage);

                                            string receivedString = Encoding.UTF8.GetString(bytesFrame.ToArray(), 0, bytesFrame.Count);
                                            Logger.Debug(ReaderTeplText.Log_LoraWebsocketRecv + receivedString);
                                            History.Debug(ReaderTeplText.Log_LoraWebsocketRecv + receivedString);
                                            // A reply may hold a protocol status message ending in
                                            // 0x03, followed by the archive JSON in the same
                                            // message. The text up to and including 0x03 is the
                                            // status, and the rest is the archive data.
                                            int indexEnd = receivedString.IndexOf('\x03');
                                            string receivedStringProt;
                                            string receivedStringArhive;
                                            // если суффикс наден, проверка префикса не нужна
                                            if (indexEnd > 0)
                                            {
                                                receivedStringProt = receivedString.Substring(0, indexEnd + 1);
                                                receivedStringArhive = receivedString.Substring(indexEnd + 1);
                                            }
                                            else
                                            {
                                                // Without 0x03 the whole text is treated as the
                                                // status reply, and the archive data is awaited
                                                // below as a separate message.
                                                receivedStringProt = receivedString;
                                                receivedStringArhive = string.Empty;
                                            }

                                            LoraOrion_DataResponse? response = LoraOrion_Base.DeserializeJSON<LoraOrion_DataResponse>(receivedStringProt);

                                            // A status that parses but is not Good marks the
                                            // archive with QualityOperation, so later passes skip
                                            // it.
                                            if (response != null && response.status != (int)Response_ErrorStatus.Good)
                                            {

                                                var pv = new ParametrValue {Time = DateTime.Now, Qualit = QualityOperation};
                                                arh.SendDat(pv);
                                                arh = conf.GetNextArhLacking(); // Это устройство больше не опрашиваем
                                                // The continue jumps to the do-while condition; with
                                                // markersCount still 0 the condition is false and
                                                // the inner loop ends.
                                                continue;

                                            }

                                            // Если ничего не совпало, то тогда ищем следующий пакет
                                            if (indexEnd == -1)
                                            {
                                                // The second message carries the archive data. It is
                                                // gathered frame by frame like the first, with a
                                                // 2048-byte buffer and the same per-frame timeout
                                                // and abort.
                                                bytesFrame.Clear();
                                                do
                                                {
                                                    var receivBuffer = new ArraySegment<Byte>(new byte[2048]);
                                                    receiveResult = _wC.ReceiveAsync(receivBuffer, CancellationToken.None);
                                                    if (!receiveResult.Wait(conf.ConnectConfNode.TimeOutAnswer))
                                                    {
                                                        _wC.Abort();
                                                        break;
                                                    }
                                                    bytesFrame.AddRange(receivBuffer.Array!.Take(receiveResult.Result.Count));
                                                } while (!receiveResult.Result.EndOfMessage);

                                                // Nothing arrived, for example after a timeout, so
                                                // no value is written and the walk moves on.
                                                if (bytesFrame.Count == 0)
                                                {
                                                    arh = conf.GetNextArhLacking(); // Это устройство больше не опрашиваем
                                                    continue;
                                                }

                                                receivedStringArhive = Encoding.UTF8.GetString(bytesFrame.ToArray(), 0, bytesFrame.Count);
                                                Logger.Debug(ReaderTeplText.Log_LoraWebsocketRecv + receivedStringArhive);
                                                History.Debug(ReaderTeplText.Log_LoraWebsocketRecv + receivedStringArhive);

                                            }

                                            // When parsing yields null, the raw reply is logged
                                            // below and the inner loop ends with no marker
                                            // counted.
                                            LoraOrion_DataResponse? dataResponse = LoraOrion_DataResponse.DeserializeJSON<LoraOrion_DataResponse>(receivedStringArhive);

                                            if (dataResponse != null)
                                            {
                                                // Если в ответе нет данных
                                                if (dataResponse.dataList.Count == 0)
                                                {
                                                    // An empty list still records the time of this
                                                    // exchange on the archive.
                                                    arh.LastTransactionDate = System.DateTime.Now;
                                                }

                                                 foreach (LoraOrion_DataResponse.LoraOrion_DataResposeItem dat in dataResponse.dataList)
                                                {
                                                    if (dat.mtype == RadioMarkerType)
                                                    {
                                                        // The marker is counted before any check; a marker
                                                        // that fails a check writes QualityOperation, which
                                                        // the loop condition tests.
                                                        markersCount++;
                                                        ParametrValue parametrValue = new ParametrValue();
                                                        string? valueRec = dat.data;
                                                        // Turns the hex payload into bytes and appends a
                                                        // checksum computed over them before parsing.
                                                        byte[] bytes = GetResponse(valueRec!);
                                                        PulsarRadiolink.Marker? marker = PulsarRadiolink.Marker.Parse(bytes, bytes.Length, 0);

                                                        try
                                                        {
                                                            // The marker's transmit time, passed through
                                                            // RoundDate, becomes the value time. A null marker
                                                            // or a missing time throws here, and the marker is
                                                            // dropped.
                                                            parametrValue.Time = arh.RoundDate(marker!.TransmitTime!.Value);
                                                        }
                                                        catch
                                                        {
                                                            Logger.Error(ReaderTeplText.Log_LoraPulsarMarkerTime);
                                                            marker = null;
                                                        }

                                                        // Every failed check from here on writes one
                                                        // QualityOperation value and leaves the record loop
                                                        // with break. The later records in this reply are
                                                        // then not read, and Tag is not moved to this
                                                        // record's time.
                                                        if (marker == null)
                                                        {
                                                            Logger.AddMessage(ReaderTeplText.Log_PulsarParceError);
                                                            History.Error(ReaderTeplText.Log_PulsarParceError);

                                                            var pv = new ParametrValue { Time = DateTime.Now, Qualit = QualityOperation };
                                                            arh.SendDat(pv);
                                                            break;
                                                        }
                                                        // Проверка соответствия прототипа ответа и прототипа 
                                                        MarkerPrototype? proto = marker!.GetMarkerPrototype();
                                                        // A marker version with no known prototype cannot be
                                                        // decoded.
                                                        if (proto == null)
                                                        {
                                                            History.Error(string.Format(ReaderTeplText.Log_LoraPulsarMarkerPrototype,
                                                                loraSend.devEui,
                                                                marker.Version));
                                                            Logger.Error(string.Format(ReaderTeplText.Log_LoraPulsarMarkerPrototype,
                                                                loraSend.devEui,
                                                                marker.Version));
                                                            var pv = new ParametrValue { Time = DateTime.Now, Qualit = QualityOperation };
                                                            arh.SendDat(pv);
                                                            break;
                                                        }

                                                        History.Info(string.Format(ReaderTeplText.Format_LogConnectLoraOrionPulsarMark,
                                                                                  marker!.GetDeviceFriendlyName(false),
                                                                                  loraSend.devEui));
                                                        // Проверка соответствия типа устройства
                                                        int modelType = marker!.GetModelType();
                                                        // The marker's model must match the configured
                                                        // device type id; a mismatch is logged with the
                                                        // model's name.
                                                        if (modelType != arh.Info!.Device!.Type!.id)
                                                        {
                                                            History.Error(string.Format(ReaderTeplText.Log_LoraOrionPulsarMarkerModel,
                                                                loraSend.devEui,
                                                                reader!.Dictionaries!.TypesDevice!.GetDevName( modelType)));
                                                            Logger.Error(string.Format(ReaderTeplText.Log_LoraOrionPulsarMarkerModel,
                                                                loraSend.devEui,
                                                                reader!.Dictionaries!.TypesDevice!.GetDevName(modelType)));
                                                            var pv = new ParametrValue { Time = DateTime.Now, Qualit = QualityOperation };
                                                            arh.SendDat(pv);
                                                            break;
                                                        }

                                                        // The archive reads a single parameter, found in the
                                                        // prototype by its data tag; its position in the
                                                        // prototype is the field index passed to ReadData.
                                                        string param = arh!.Info.ParametrRead;

                                                        DataFieldPrototype? prototype = proto.FirstOrDefault((p) => p.DataTag == param);

                                                        if (prototype == null)
                                                        {
                                                            History.Error(string.Format(ReaderTeplText.Log_LoraPulsarMarkerPrototypeParam,
                                                                param,
                                                                arh.ArchiveType));
                                                            var pv = new ParametrValue { Time = DateTime.Now, Qualit = QualityOperation };
                                                            arh.SendDat(pv);
                                                            break;
                                                        }

                                                        int indexField = proto.IndexOf(prototype);

                                                        ParametrValue pvar = marker!.ReadData(indexField);

                                                        try
                                                        {
                                                            // A field reported as not available is stored as a
                                                            // good value with no number.
                                                            if (pvar.Qualit == QualityLoraNotAvailable)
                                                            {
                                                                pvar.Qualit = QualityGood;
                                                                pvar.Value = null;
                                                            }

                                                            ParametrValue[] pvars = { pvar };
                                                            lock (reader!)
                                                            {
                                                                arh.Status = string.Format(ReaderTeplText.Log_ArchiveWrite,
                                                                    pvars.Length);
                                                            }

                                                            // Only the one read value is sent for this record,
                                                            // so the status count written above is always 1.
                                                            arh.SendDat(pvars);
                                                        }
                                                        catch
                                                        {
                                                            // A failure while saving is only logged with the
                                                            // point id, and the record loop goes on.
                                                            Logger.Error(ReaderTeplText.Log_ArchiveWriteError +
                                                                arh.Point!.idPoint);
                                                        }
                                                    }
                                                    // Runs for every record, marker or not, so the next
                                                    // request starts after the latest record time in
                                                    // this reply.
                                                    arh.Tag = dat.time; 
                                                }
                                                // Goes to the do-while condition: with at least one
                                                // marker counted, the same archive is asked again
                                                // from the new Tag; with none, the walk moves on.
                                                continue;
                                            }

                                            // Reached only when the archive text did not parse; no
                                            // marker was counted, so the inner loop ends.
                                            Logger.Info(ReaderTeplText.Log_LoraMessage + receivedStringArhive);
                                            History.Warning(ReaderTeplText.Log_LoraMessage);

                                        }
                                        else
                                        {
                                            // Stays at the interrupted code unless the server's
                                            // first message reports Good status.
                                            int qual = QualitySessionInterrupted;

                                            try
                                            {
                                                Logger.Debug(ReaderTeplText.Log_LoraWebsocketLinkStart + uri);
                                                History.Debug(ReaderTeplText.Log_LoraWebsocketLinkStart + uri);
                                                // The connect and the server's greeting are each
                                                // waited on for at most TimeOutAnswer. Any exception
                                                // here, a null reply included, is logged and leaves
                                                // qual at the interrupted code.
                                                _wC.ConnectAsync(uri, _cancellationToken).Wait(conf.ConnectConfNode.TimeOutAnswer);
                                                var bufferReceiv = new ArraySegment<Byte>(new Byte[1024]);
                                                _wC.ReceiveAsync(bufferReceiv, CancellationToken.None).Wait(conf.ConnectConfNode.TimeOutAnswer);

                                                string receivedString = Encoding.UTF8.GetString(bufferReceiv.Array!, 0, bufferReceiv.Count);
                                                Logger.Debug(ReaderTeplText.Log_LoraWebsocketRecv + receivedString);
                                                History.Debug(ReaderTeplText.Log_LoraWebsocketRecv + receivedString);


                                                LoraOrion_Response_connected? response = LoraOrion_Response_connected.DeserializeJSON<LoraOrion_Response_connected>(receivedString);
                                                switch (response!.status)
                                                {
                                                    case (int)Response_ErrorStatus.Good:
                                                        qual = QualityGood;
                                                        History.Info(ReaderTeplText.Log_LoraConnectionEstablished + 
                                                            conf.ConnectConfNode.Lora_Orion_Net_point);
                                                        Logger.Info(ReaderTeplText.Log_LoraConnectionEstablished +
                                                            conf.ConnectConfNode.Lora_Orion_Net_point);
                                                        break;
                                                    // Any status other than Good, and any error code,
                                                    // leaves qual at the interrupted value; only the
                                                    // general and authentication errors add a log entry.
                                                    case (int)Response_ErrorStatus.Error:
                                                        switch (response.error_code)
                                                        {
                                                            case (int)Response_error_code.General:
                                                                qual = QualitySessionInterrupted;
                                                                History.Error(ReaderTeplText.Log_LoraConnectionGeneralError + 
                                                                    conf.ConnectConfNode.Lora_Orion_Net_point);
                                                                Logger.Error(ReaderTeplText.Log_LoraConnectionGeneralError +
                                                                    conf.ConnectConfNode.Lora_Orion_Net_point);
                                                                break;
                                                            case (int)Response_error_code.Authentication_Failed:
                                                                qual = QualitySessionInterrupted;
                                                                History.Error(ReaderTeplText.Log_LoraConnectionErrorToken);
                                                                Logger.Error(ReaderTeplText.Log_LoraConnectionErrorToken);
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                        break;
                                                }
                                            }
                                            catch (Exception er)
                                            {
                                                Logger.AddMessage(er);
                                                History.Error(er.Message);
                                            }

                                            // Without a good connection, every archive still
                                            // pending in this config gets one value with qual, and
                                            // the walk then leaves the inner loop.
                                            if (qual != QualityGood)
                                            {
                                                do
                                                {
                                                    var pv = new ParametrValue { Time = DateTime.Now, Qualit = qual };

                                                    arh.SendDat(pv);
                                                    arh = conf.GetNextArhLacking(); // Это устройство больше не опрашиваем
                                                }
                                                while (arh != null);
                                                break;

                                            }
                                        }
                                    } while (markersCount > 0 && arh.LastParamValue.Qualit != QualityOperation);
                                    // Takes the next archive once the inner loop ends.
                                    arh = conf.GetNextArhLacking();
                                }
                            }
                            catch (Exception er)
                            {
                                // Any other failure is logged and ends the walk over this config's
                                // archives for this pass; the main loop then goes on.
                                Logger.AddMessage(er);
                                History.Error(er.Message);
                            }
                        }
                    }
                }
            }
        }
    }
}
