/*
 * Implements the strategies of a container connection. For each connection config, a ReadStrategy
 * collects the devices it handles and keeps one virtual task per config on the reader's task
 * control. AddConnect registers configs. ProcessTasks can then be called again and again to drop
 * canceled tasks and start the missing ones, and CancelTasks ends them all. DeviceReadStrategy and
 * ArchiveReadStrategy divide devices by whether the type equals -309, so each device passes the
 * filter of exactly one of them, and both report per-config device counts for diagnostics.
 */
using BDConfigTepl;
using PulsarWork;
using ReaderTepl.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ReaderTepl
{
    /// <summary>
    /// Стратегии контейнерного соединения: сбор приборов с реальных соединений объекта и задачи
    /// чтения на них. Само чтение приборов через соединения-источники в исходниках отсутствует:
    /// задачи стратегий только занимают объекты опроса своих соединений.
    /// </summary>
    public sealed partial class ContainerConnectRead
    {
        /// <summary>
        /// Граница рабочих состояний цикла Readed
        /// </summary>
        private static class ReadStates
        {
            public const StateConnectRead WORK = StateConnectRead.Started;
        }

        private abstract partial class ReadStrategy
        {
            /// <summary>
            /// Запоминает приборы объектов соединения, которые читает эта стратегия
            /// </summary>
            public void AddConnect(ConnectNode connect)
            {
                for (int i = 0; i < connect.Count; i++)
                {
                    var config = connect[i];
                    var devices = config.Devices.Where(IsDeviceReadable).ToList();
                    // Configs with no matching device are skipped, and a config already registered
                    // keeps its first device list, so adding the same connect twice changes
                    // nothing.
                    if (devices.Count > 0 && !devicesByConfig.ContainsKey(config))
                        devicesByConfig.Add(config, devices);
                }
            }

            /// <summary>
            /// Ставит задачу на каждый объект без задачи, убирает отмененные
            /// </summary>
            public void ProcessTasks()
            {
                // Canceled tasks are removed first, so their configs get a new task in this same
                // pass.
                tasks.RemoveAll(t => t.Canceled);
                foreach (var config in devicesByConfig.Keys)
                {
                    // Keeps at most one live task per config: a config that already has a task is
                    // skipped.
                    if (tasks.Any(t => t.Config.ConnectConfNode == config))
                        continue;
                    var connectRead = container.reader.GetConnectReadByConnectNode(config.ParentConnect);
                    var configRead = container.reader.GetConfigReadByConfigNode(config);
                    // If the reader has no read object for the connect or the config, or no task
                    // control yet, the config is skipped and retried on the next call.
                    if (connectRead == null || configRead == null || container.reader.TaskControl == null)
                        continue;
                    var task = CreateTask(connectRead, config, configRead);
                    if (task != null)
                        tasks.Add(task);
                }
            }

            public void CancelTasks()
            {
                // Cancels every task, then empties the list, so the next ProcessTasks starts tasks
                // for all configs again.
                foreach (var task in tasks.ToArray())
                    task.Cancel();
                tasks.Clear();
            }

            protected ConfigConnectRead.VirtualTask StartTask(ConnectConfigNode connectConfig)
            {
                return container.reader.TaskControl.StartVirtualTask(connectConfig, () => { });
            }

            protected void AddConfigDiagnostics(ArrayList diagnosticMessages, string kind)
            {
                // Adds one message per registered config, holding the kind, the config's display
                // name and its number of devices.
                foreach (var pair in devicesByConfig)
                    diagnosticMessages.Add(new DiagnosticMessage(kind + " " + pair.Key.DisplayName, pair.Value.Count));
            }
        }

        private sealed partial class DeviceReadStrategy
        {
            protected override bool IsDeviceReadable(DeviceNode device)
            {
                return device.TypDev != -309;
            }

            protected override ConfigConnectRead.VirtualTask CreateTask(ConnectRead connectRead, ConnectConfigNode connectConfig, ConfigConnectRead configRead)
            {
                return StartTask(connectConfig);
            }

            public override void AddDiagnostics(ArrayList diagnosticMessages)
            {
                AddConfigDiagnostics(diagnosticMessages, "Приборы");
            }
        }

        private sealed partial class ArchiveReadStrategy
        {
            /// <summary>
            /// Приёмники узкополосной радиосети (тип -309) дают архивы ретранслируемых приборов
            /// </summary>
            protected override bool IsDeviceReadable(DeviceNode device)
            {
                return device.TypDev == -309;
            }

            protected override ConfigConnectRead.VirtualTask CreateTask(ConnectRead connectRead, ConnectConfigNode connectConfig, ConfigConnectRead configRead)
            {
                return StartTask(connectConfig);
            }

            public override void AddDiagnostics(ArrayList diagnosticMessages)
            {
                AddConfigDiagnostics(diagnosticMessages, "Приёмники");
            }

            internal static byte[] GetMessageBytes(NarrowbandReceiver.MessageInfo message)
            {
                return message.Data;
            }
        }
    }
}
