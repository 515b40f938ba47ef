/*
 * Drop-down property-grid editor for an ObjectTypes value. It shows every known type as a
 * checkbox, ticked when its key is already selected, with an OK button that closes the drop-down.
 * After closing, the selection is rebuilt from the ticked boxes and returned inside a new
 * ObjectTypes object. Values of any other type, or a missing editor service, pass through
 * unchanged.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.Design;

namespace ConfigRep.DataObjects.TypeConverters
{
    public class ObjectTypesDropDownEditor : UITypeEditor
    {
        public ObjectTypesDropDownEditor() { }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if ((context != null) && (provider != null))
            {
                IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
                if ((edSvc != null) && (value is ObjectTypes))
                {
                    ObjectTypes model = (ObjectTypes)value;
                    UserControl cbList = new UserControl();

                    CheckedListBox lbObjectTypes = new CheckedListBox();
                    foreach (KeyValuePair<int, string> kvp in model.AllObjects)
                    {
                        bool itemChecked = model.SelectedTypes.Contains(kvp.Key);
                        lbObjectTypes.Items.Add(kvp.Value, itemChecked);
                    }
                    lbObjectTypes.Dock = DockStyle.Fill;
                    cbList.Controls.Add(lbObjectTypes);

                    Button button = new Button();
                    button.Text = "ОК";
                    button.Click += delegate (object sender, EventArgs e)
                    {
                        if (edSvc != null)
                        {
                            edSvc.CloseDropDown();
                        }
                    };
                    button.BackColor = Color.FromKnownColor(KnownColor.ButtonFace);
                    button.Dock = DockStyle.Bottom;

                    cbList.Controls.Add(button);
                    // DropDownControl blocks until the drop-down closes, whether by the OK button
                    // or by clicking away, so the code below reads the final ticks.
                    edSvc.DropDownControl(cbList);

                    // The model's SelectedTypes is cleared and refilled in place, so the original
                    // object also carries the new selection.
                    model.SelectedTypes.Clear();
                    foreach (KeyValuePair<int, string> kvp in model.AllObjects)
                    {
                        // Matching is by display text, so keys that share a name are selected or
                        // dropped together.
                        if (lbObjectTypes.CheckedItems.Contains(kvp.Value))
                        {
                            model.SelectedTypes.Add(kvp.Key);
                        }
                    }

                    value = new ObjectTypes { AllObjects = model.AllObjects, SelectedTypes = model.SelectedTypes };
                }
            }
            return base.EditValue(context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null)
            {
                return UITypeEditorEditStyle.DropDown;
            }
            return base.GetEditStyle(context);
        }
    }
}
