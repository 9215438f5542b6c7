/*
 * Holds one metadata parameter of a part and its current text value. The constructor seeds Value
 * from the parameter's Default and then overrides it with InitialValue when one is given.
 * Assigning Value always clears IsInDrawing, so any edit must be marked for drawing again
 * explicitly.
 */
using GalviLia.Texts.Informations;

namespace GalviLia.Texts.Informations
{
    public class MetaData
    {
        public CAMData.Data.PartMetaData.MDParameter MDParameter { get; set; }



        private string _Value = null;
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                // Quando valorizzo un valore aggiorno la flag che valida la stampa in disegno
                if (this.IsInDrawing)
                {
                    this.IsInDrawing = false;
                }
            }
        }

        private bool _IsInDrawing = false;
        public bool IsInDrawing
        {
            get
            {
                return _IsInDrawing;
            }
            set
            {
                _IsInDrawing = value;
            }
        }

        public MetaData( ) : this (null, null, false )
        {}

        public MetaData(CAMData.Data.PartMetaData.MDParameter parameter, string InitialValue = null, bool InDrawing = false)
        {
            // With a null parameter nothing is assigned, so the parameterless constructor yields a
            // null MDParameter, a null Value and IsInDrawing false.
            if ( parameter != null )
            {
                MDParameter = parameter;
                // Il valore iniziale è il default del parametro
                if (MDParameter != null)
                {
                    this.Value = MDParameter.Default;
                }

                if (InitialValue != null)
                {
                    this.Value = InitialValue;
                }

                // Set last because the Value assignments above clear the flag; moving this line
                // before them would lose InDrawing.
                this.IsInDrawing = InDrawing;
            }
        }
    }
}
