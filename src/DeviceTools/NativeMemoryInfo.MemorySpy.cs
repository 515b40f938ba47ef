using System.Collections.Generic;
using System.Linq;

namespace DeviceTools
{
    public sealed partial class NativeMemoryInfo
    {
        private sealed partial class MemorySpy
        {
            public sealed partial class AllocationRecord
            {
                /// <summary>
                /// Блок освобождён (или куча переинициализирована).
                /// </summary>
                public bool IsReleased => disposed;

                /// <summary>
                /// Размер блока, если его сообщил аллокатор (события OSAL дают только адрес).
                /// </summary>
                public int Size { get; set; }

                /// <summary>
                /// Номер выделения по порядку; блок снова считается занятым.
                /// </summary>
                public void UpdatePosition(int newPosition)
                {
                    position = newPosition;
                    disposed = false;
                }

                public void UpdatePosition(bool released)
                {
                    disposed = released;
                }
            }

            /// <summary>
            /// Адреса блоков, выделенных с начала слежения.
            /// </summary>
            public int[] Keys
            {
                get { lock (allocated) return allocated.Keys.ToArray(); }
            }

            public AllocationRecord this[int address]
            {
                get { lock (allocated) return allocated[address]; }
            }

            private void MemoryAllocated(int block)
            {
                lock (allocated)
                {
                    // Повторное выделение того же адреса переносит запись на новый номер.
                    if (allocated.TryGetValue(block, out var rec))
                        rec.UpdatePosition(++cpps);
                    else
                        allocated[block] = new AllocationRecord(++cpps);
                }
            }

            private void MemoryFree(int block)
            {
                lock (allocated)
                {
                    if (allocated.TryGetValue(block, out var rec))
                        rec.Dispose();
                }
            }

            /// <summary>
            /// После переинициализации кучи все прежние блоки свободны.
            /// </summary>
            public void OnReset()
            {
                lock (allocated)
                {
                    foreach (var rec in allocated.Values)
                        rec.Dispose();
                }
            }
        }
    }
}
