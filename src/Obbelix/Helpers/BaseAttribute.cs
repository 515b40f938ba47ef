using System;

namespace Obbelix.Helpers {
    /// <summary>
    /// Общая база атрибутов библиотеки.
    /// </summary>
    public abstract class BaseAttribute : Attribute {
    }
}
