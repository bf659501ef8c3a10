/*
 * Exposes the form's controls as properties over private backing fields. Labels, group boxes, most
 * text boxes and the background worker only store and return the field. The buttons, the combo
 * box, the check box, the list box and several text boxes also move one form handler from the
 * control previously held to the control being assigned. Every setter is marked Synchronized, so
 * assignments lock on the form instance while getters take no lock. Each handler-moving setter
 * follows the same order: unsubscribe from the old control, store the new reference, then
 * subscribe to that reference, so a control replaced through the property stops calling the form.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TestOrdersAPIv1
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Plain storage property with no event wiring. It is internal virtual rather than private,
        /// so code in the same assembly can read or assign it, and a derived form can override it.
        /// </summary>
        internal virtual TextBox TxbPlus
        {
            get
            {
                return _TxbPlus;
            }

            // Synchronized on an instance member makes the runtime lock the form object for the
            // whole setter. Two threads assigning properties of the same form therefore run one
            // after the other. The getter has no such lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbPlus = value;
            }
        }

        /// <summary>
        /// Keeps BtnPrepData_Click attached to whichever button is currently stored. With a button
        /// A already stored, assigning button B detaches the handler from A and attaches it to B.
        /// Clicking A afterwards no longer reaches the form. Assigning the same button again
        /// removes and re-adds the handler, so it stays subscribed once.
        /// </summary>
        private Button BtnPrepData
        {
            get
            {
                return _BtnPrepData;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // A new delegate is built on each assignment. The removal below still matches the
                // one added earlier, because delegate equality compares the target instance and
                // the method, and both are the same here.
                EventHandler value2 = BtnPrepData_Click;
                Button btnPrepData = _BtnPrepData;
                // On the first assignment the field is still null. Without this check, the
                // unsubscribe would dereference null and throw a NullReferenceException.
                if (btnPrepData != null)
                {
                    btnPrepData.Click -= value2;
                }

                // The field is replaced before the new control is subscribed, and the local is
                // then reloaded from the field. The handler therefore goes to exactly the control
                // now stored. Assigning null stops after the removal and attaches nothing.
                _BtnPrepData = value;
                btnPrepData = _BtnPrepData;
                if (btnPrepData != null)
                {
                    btnPrepData.Click += value2;
                }
            }
        }

        /// <summary>
        /// Same detach, store, attach sequence as BtnPrepData, here carrying BtnAdd_Click across
        /// replacements of the add button.
        /// </summary>
        private Button BtnAdd
        {
            get
            {
                return _BtnAdd;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value2 = BtnAdd_Click;
                // Captures the currently stored button so its Click subscription can be removed
                // before the field is overwritten. After the overwrite, the old reference is no
                // longer reachable through the property.
                Button btnAdd = _BtnAdd;
                if (btnAdd != null)
                {
                    btnAdd.Click -= value2;
                }

                _BtnAdd = value;
                btnAdd = _BtnAdd;
                if (btnAdd != null)
                {
                    btnAdd.Click += value2;
                }
            }
        }

        /// <summary>
        /// Labels in this form are stored without any handler, so assigning one only replaces the
        /// field under the form lock.
        /// </summary>
        private Label label7
        {
            get
            {
                return _label7;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _label7 = value;
            }
        }

        private Label label3
        {
            get
            {
                return _label3;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _label3 = value;
            }
        }

        private Label label2
        {
            get
            {
                return _label2;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _label2 = value;
            }
        }

        /// <summary>
        /// Moves TxbCta_TextChanged between text boxes on reassignment. After a swap, edits in the
        /// old box no longer raise the form's handler, and edits in the new one do.
        /// </summary>
        private TextBox TxbCta
        {
            get
            {
                return _TxbCta;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Removal and subscription both use this single delegate value. If they used
                // handlers for different methods, the old box would keep its subscription.
                EventHandler value2 = TxbCta_TextChanged;
                TextBox txbCta = _TxbCta;
                if (txbCta != null)
                {
                    txbCta.TextChanged -= value2;
                }

                _TxbCta = value;
                txbCta = _TxbCta;
                if (txbCta != null)
                {
                    txbCta.TextChanged += value2;
                }
            }
        }

        private Label label1
        {
            get
            {
                return _label1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _label1 = value;
            }
        }

        /// <summary>
        /// Same TextChanged wiring as TxbCta, using TxbServidor_TextChanged for the text box held
        /// in this property.
        /// </summary>
        private TextBox TxbServidor
        {
            get
            {
                return _TxbServidor;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value2 = TxbServidor_TextChanged;
                // Null on first assignment, which skips the removal. On later assignments this is
                // the previous text box, which loses its handler.
                TextBox txbServidor = _TxbServidor;
                if (txbServidor != null)
                {
                    txbServidor.TextChanged -= value2;
                }

                _TxbServidor = value;
                txbServidor = _TxbServidor;
                if (txbServidor != null)
                {
                    txbServidor.TextChanged += value2;
                }
            }
        }

        /// <summary>
        /// Internal virtual combo box whose setter keeps CboTpoVta_SelectedIndexChanged subscribed
        /// to the stored instance. The event is SelectedIndexChanged rather than a text or click
        /// event, so only selection changes on the current combo box reach the form.
        /// </summary>
        internal virtual ComboBox CboTpoVta
        {
            get
            {
                return _CboTpoVta;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value2 = CboTpoVta_SelectedIndexChanged;
                ComboBox cboTpoVta = _CboTpoVta;
                if (cboTpoVta != null)
                {
                    // Detaching from the old combo box before overwriting the field prevents a
                    // replaced combo box from still calling the form's handler.
                    cboTpoVta.SelectedIndexChanged -= value2;
                }

                _CboTpoVta = value;
                cboTpoVta = _CboTpoVta;
                if (cboTpoVta != null)
                {
                    cboTpoVta.SelectedIndexChanged += value2;
                }
            }
        }

        /// <summary>
        /// Text box stored with no handler, so changes to its text raise nothing through this
        /// property.
        /// </summary>
        private TextBox TxbClave
        {
            get
            {
                return _TxbClave;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbClave = value;
            }
        }

        private Label Label4
        {
            get
            {
                return _Label4;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label4 = value;
            }
        }

        /// <summary>
        /// Another plain label field. The Synchronized setter is its only behavior beyond storing
        /// the reference.
        /// </summary>
        private Label Label5
        {
            get
            {
                return _Label5;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label5 = value;
            }
        }

        private TextBox TxbNombre
        {
            get
            {
                return _TxbNombre;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbNombre = value;
            }
        }

        private Label Label8
        {
            get
            {
                return _Label8;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label8 = value;
            }
        }

        private TextBox TxbDomicilio
        {
            get
            {
                return _TxbDomicilio;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbDomicilio = value;
            }
        }

        private Label Label9
        {
            get
            {
                return _Label9;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label9 = value;
            }
        }

        private TextBox TxbColonia
        {
            get
            {
                return _TxbColonia;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbColonia = value;
            }
        }

        private Label Label10
        {
            get
            {
                return _Label10;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label10 = value;
            }
        }

        private TextBox TxbCiudad
        {
            get
            {
                return _TxbCiudad;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbCiudad = value;
            }
        }

        private Label Label11
        {
            get
            {
                return _Label11;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label11 = value;
            }
        }

        /// <summary>
        /// Plain text box storage. Its contents are read or written only by code outside this
        /// property.
        /// </summary>
        private TextBox TxbCP
        {
            get
            {
                return _TxbCP;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbCP = value;
            }
        }

        private Label Label12
        {
            get
            {
                return _Label12;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label12 = value;
            }
        }

        /// <summary>
        /// Wires TxbTel_TextChanged with the same unsubscribe-store-subscribe order. Among the
        /// address and contact boxes around it, this is the only one carrying a handler.
        /// </summary>
        private TextBox TxbTel
        {
            get
            {
                return _TxbTel;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value2 = TxbTel_TextChanged;
                // Previous telephone box, or null before the first assignment.
                TextBox txbTel = _TxbTel;
                if (txbTel != null)
                {
                    txbTel.TextChanged -= value2;
                }

                _TxbTel = value;
                txbTel = _TxbTel;
                if (txbTel != null)
                {
                    txbTel.TextChanged += value2;
                }
            }
        }

        private Label Label13
        {
            get
            {
                return _Label13;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label13 = value;
            }
        }

        /// <summary>
        /// Unlike TxbTel, this text box gets no TextChanged handler when assigned.
        /// </summary>
        private TextBox TxbCel
        {
            get
            {
                return _TxbCel;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbCel = value;
            }
        }

        private Label Label14
        {
            get
            {
                return _Label14;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label14 = value;
            }
        }

        /// <summary>
        /// Each memo text box is plain storage, and none of them wires a handler.
        /// </summary>
        private TextBox TxbMemo4
        {
            get
            {
                return _TxbMemo4;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbMemo4 = value;
            }
        }

        private Label Label15
        {
            get
            {
                return _Label15;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label15 = value;
            }
        }

        private TextBox TxbMemo3
        {
            get
            {
                return _TxbMemo3;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbMemo3 = value;
            }
        }

        private Label Label16
        {
            get
            {
                return _Label16;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label16 = value;
            }
        }

        private TextBox TxbMemo2
        {
            get
            {
                return _TxbMemo2;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbMemo2 = value;
            }
        }

        private Label Label17
        {
            get
            {
                return _Label17;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label17 = value;
            }
        }

        private TextBox TxbMemo1
        {
            get
            {
                return _TxbMemo1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbMemo1 = value;
            }
        }

        private Label Label18
        {
            get
            {
                return _Label18;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label18 = value;
            }
        }

        /// <summary>
        /// Internal virtual like TxbPlus, so other types in the assembly can reach it. It stores
        /// the text box only and adds no event wiring.
        /// </summary>
        internal virtual TextBox TxbPagos
        {
            get
            {
                return _TxbPagos;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbPagos = value;
            }
        }

        /// <summary>
        /// Check box whose CheckedChanged event is routed to ChkIvaInc_CheckedChanged. Swapping the
        /// check box moves that subscription with it.
        /// </summary>
        internal virtual CheckBox ChkIvaInc
        {
            get
            {
                return _ChkIvaInc;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value2 = ChkIvaInc_CheckedChanged;
                CheckBox chkIvaInc = _ChkIvaInc;
                if (chkIvaInc != null)
                {
                    // Removes the handler from the old check box so toggling it after replacement
                    // has no effect on the form.
                    chkIvaInc.CheckedChanged -= value2;
                }

                _ChkIvaInc = value;
                chkIvaInc = _ChkIvaInc;
                if (chkIvaInc != null)
                {
                    chkIvaInc.CheckedChanged += value2;
                }
            }
        }

        /// <summary>
        /// Group boxes are containers stored without handlers.
        /// </summary>
        internal virtual GroupBox GroupBox1
        {
            get
            {
                return _GroupBox1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _GroupBox1 = value;
            }
        }

        private Label Label6
        {
            get
            {
                return _Label6;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label6 = value;
            }
        }

        private Label Label19
        {
            get
            {
                return _Label19;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label19 = value;
            }
        }

        /// <summary>
        /// The background worker is stored without attaching any of its events in this setter.
        /// Assigning a new worker leaves whatever subscriptions the old and new workers already
        /// have unchanged.
        /// </summary>
        internal virtual System.ComponentModel.BackgroundWorker BGWPrep
        {
            get
            {
                return _BGWPrep;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _BGWPrep = value;
            }
        }

        /// <summary>
        /// List box whose DoubleClick is routed to LstResults_DoubleClick. Only the list box
        /// currently held by the property keeps that subscription after a reassignment.
        /// </summary>
        internal virtual ListBox LstResults
        {
            get
            {
                return _LstResults;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value2 = LstResults_DoubleClick;
                ListBox lstResults = _LstResults;
                if (lstResults != null)
                {
                    // Unsubscribes the previous list box so a double-click on it after replacement
                    // does not run the handler twice or on stale content.
                    lstResults.DoubleClick -= value2;
                }

                _LstResults = value;
                lstResults = _LstResults;
                if (lstResults != null)
                {
                    lstResults.DoubleClick += value2;
                }
            }
        }

        /// <summary>
        /// Routes TextChanged of this box to TxbAbr_TextChanged, moving the subscription whenever a
        /// different text box is assigned.
        /// </summary>
        private TextBox TxbAbr
        {
            get
            {
                return _TxbAbr;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value2 = TxbAbr_TextChanged;
                TextBox txbAbr = _TxbAbr;
                if (txbAbr != null)
                {
                    txbAbr.TextChanged -= value2;
                }

                _TxbAbr = value;
                txbAbr = _TxbAbr;
                if (txbAbr != null)
                {
                    txbAbr.TextChanged += value2;
                }
            }
        }

        /// <summary>
        /// Same pattern for TxbCaj_TextChanged. Together with TxbCta, TxbServidor, TxbTel and
        /// TxbAbr, these are the text boxes whose edits reach the form through a handler.
        /// </summary>
        private TextBox TxbCaj
        {
            get
            {
                return _TxbCaj;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value2 = TxbCaj_TextChanged;
                TextBox txbCaj = _TxbCaj;
                if (txbCaj != null)
                {
                    txbCaj.TextChanged -= value2;
                }

                _TxbCaj = value;
                txbCaj = _TxbCaj;
                if (txbCaj != null)
                {
                    // Subscribes only when the newly stored value is non-null, so clearing the
                    // property leaves no box attached.
                    txbCaj.TextChanged += value2;
                }
            }
        }

        private Label Label20
        {
            get
            {
                return _Label20;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label20 = value;
            }
        }

        /// <summary>
        /// Plain storage text box with no handler.
        /// </summary>
        private TextBox TxbCorreo
        {
            get
            {
                return _TxbCorreo;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbCorreo = value;
            }
        }

        /// <summary>
        /// The subtotal, tax, credit, change, folio and account text boxes that follow are all
        /// plain storage. Filling them is done by code outside these properties.
        /// </summary>
        private TextBox TxbSubTotal
        {
            get
            {
                return _TxbSubTotal;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbSubTotal = value;
            }
        }

        private Label Label21
        {
            get
            {
                return _Label21;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label21 = value;
            }
        }

        private TextBox TxbIva
        {
            get
            {
                return _TxbIva;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbIva = value;
            }
        }

        private Label Label22
        {
            get
            {
                return _Label22;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label22 = value;
            }
        }

        private TextBox TxbCreditos
        {
            get
            {
                return _TxbCreditos;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbCreditos = value;
            }
        }

        private Label Label23
        {
            get
            {
                return _Label23;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label23 = value;
            }
        }

        private TextBox TxbCambio
        {
            get
            {
                return _TxbCambio;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbCambio = value;
            }
        }

        private Label Label24
        {
            get
            {
                return _Label24;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label24 = value;
            }
        }

        private TextBox TxbFolio
        {
            // Returns the stored reference without locking, so a read racing a synchronized
            // assignment sees either the old or the new control.
            get
            {
                return _TxbFolio;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbFolio = value;
            }
        }

        private Label Label25
        {
            get
            {
                return _Label25;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label25 = value;
            }
        }

        private TextBox TxbCuenta
        {
            get
            {
                return _TxbCuenta;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbCuenta = value;
            }
        }

        private Label Label26
        {
            get
            {
                return _Label26;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label26 = value;
            }
        }

        /// <summary>
        /// Internal virtual button that keeps BtnRequest_Click attached to the stored instance
        /// across reassignments.
        /// </summary>
        internal virtual Button BtnRequest
        {
            get
            {
                return _BtnRequest;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value2 = BtnRequest_Click;
                Button btnRequest = _BtnRequest;
                if (btnRequest != null)
                {
                    // Detaches the request handler from the button being replaced.
                    btnRequest.Click -= value2;
                }

                _BtnRequest = value;
                btnRequest = _BtnRequest;
                if (btnRequest != null)
                {
                    btnRequest.Click += value2;
                }
            }
        }

        /// <summary>
        /// The handler subscribed here is Button1_Click, not a method named after BtnSend. Renaming
        /// this property does not change which method a click runs; only the delegate on the next
        /// line decides that.
        /// </summary>
        private Button BtnSend
        {
            get
            {
                return _BtnSend;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Button1_Click is the method used both for removal from the old button and
                // subscription on the new one.
                EventHandler value2 = Button1_Click;
                Button btnSend = _BtnSend;
                if (btnSend != null)
                {
                    btnSend.Click -= value2;
                }

                _BtnSend = value;
                btnSend = _BtnSend;
                if (btnSend != null)
                {
                    btnSend.Click += value2;
                }
            }
        }

        /// <summary>
        /// Plain date text box; no event wiring on assignment.
        /// </summary>
        private TextBox TxbDate
        {
            get
            {
                return _TxbDate;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbDate = value;
            }
        }

        private Label Label27
        {
            get
            {
                return _Label27;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label27 = value;
            }
        }

        /// <summary>
        /// Status text box stored without handlers.
        /// </summary>
        private TextBox TxbStatus
        {
            get
            {
                return _TxbStatus;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TxbStatus = value;
            }
        }

        private Label Label28
        {
            get
            {
                return _Label28;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label28 = value;
            }
        }

        /// <summary>
        /// Second container group box, stored under the same instance lock as the other setters.
        /// </summary>
        internal virtual GroupBox GroupBox2
        {
            get
            {
                return _GroupBox2;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _GroupBox2 = value;
            }
        }

        /// <summary>
        /// Internal virtual button wired to Button1_Click_1, a method separate from the
        /// Button1_Click used by BtnSend. Each button therefore runs its own handler.
        /// </summary>
        internal virtual Button BtnTest
        {
            get
            {
                return _BtnTest;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Uses Button1_Click_1 for both the removal and the subscription, so the test
                // button never picks up BtnSend's handler through this setter.
                EventHandler value2 = Button1_Click_1;
                Button btnTest = _BtnTest;
                if (btnTest != null)
                {
                    btnTest.Click -= value2;
                }

                _BtnTest = value;
                btnTest = _BtnTest;
                if (btnTest != null)
                {
                    // Final subscription on the newly stored test button. It is skipped when null
                    // is assigned.
                    btnTest.Click += value2;
                }
            }
        }
    }
}
