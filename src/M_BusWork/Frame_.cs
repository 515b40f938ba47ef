/*
 * Base frame whose defaults report empty and return no message bytes; subclasses override
 * InitFields, Empty and GetMessage.
 */
using System;

namespace M_BusWork
{
  public class Frame_ : ICloneable
  {
    #region Constructors

    public Frame_()
    {
      InitFields();
    }

    #endregion

    #region Methods

    public virtual bool Empty()
    {
      return true;
    }

    protected virtual void InitFields()
    {
      fArrayByte = null;
    }

    public virtual byte[] GetMessage()
    {
      return null;
    }

    /// <summary>
    /// The copy is shallow, so it shares the same fArrayByte array.
    /// </summary>
    public object Clone()
    {
      return this.MemberwiseClone();
    }

    #endregion

    #region Fields

    protected byte[] fArrayByte;
    #endregion
  }
}
