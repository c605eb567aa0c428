/*
 * Backs a window that edits a stock inventory document made of a header, bound through
 * DataContext, and a grid of product lines. FicheiroStocks holds the header and LinhasStock holds
 * the editable lines; the two are kept apart while editing and joined only when saving, when the
 * list is copied into the Stock array. Opening an XML stock file replaces both, importing a SAF-T
 * billing file appends one line per product, and creating a new document resets both. Focus and
 * cell-change handlers put help text for the current field or column into txtAjuda.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Windows.Controls.Ribbon;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
 
namespace ATStocks
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Root object that is serialized to and from the XML file; because it is replaced on open
        /// and on new, DataContext must be reassigned each time.
        /// </summary>
        public StockFile FicheiroStocks = new StockFile();
        /// <summary>
        /// The grid edits this List rather than FicheiroStocks.Stock, since a list can grow while
        /// rows are added; GravarFicheiro copies it back into the array.
        /// </summary>
        public List<Stock> LinhasStock = new List<Stock>();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = FicheiroStocks;
         
          // Defaults the header to the previous calendar year: run in year Y, FiscalYear becomes
          // Y-1 and EndDate becomes the last day of Y-1.
          FicheiroStocks.StockHeader = new StockHeader() { FileVersion = "1_02", FiscalYear = DateTime.Now.AddYears(-1).Year.ToString(), EndDate = new DateTime(DateTime.Now.AddYears(-1).Year, 12, 31), NoStock = false, TaxRegistrationNumber = "999999990" };
            // The category column offers every ProductCategory enum value as its choices.
            colCategoriasProdutos.ItemsSource= Enum.GetValues(typeof(ProductCategory));
            dgLinhas.ItemsSource = LinhasStock;
        }

        /// <summary>
        /// Loads a StockFile from pCaminho and replaces both the header and the line list; if
        /// opening or deserializing fails, the error is shown and FicheiroStocks keeps its previous
        /// object, because the assignment never happens.
        /// </summary>
        void LerFicheiro(string pCaminho)
        {
            try
            {
                FileStream pFich = new FileStream(pCaminho, FileMode.Open, FileAccess.Read, FileShare.Read);
                XmlSerializer s = new XmlSerializer(typeof(StockFile));
                //mapear todo o conteudo do ficheiro
                FicheiroStocks = (StockFile)s.Deserialize(pFich);

                // Stock can be null when the file has no lines, and the List constructor throws on
                // null, so an empty list is used instead.
                if (FicheiroStocks.Stock != null)
                {
                    LinhasStock = new List<Stock>(FicheiroStocks.Stock);
                }
                else
                {
                    LinhasStock = new List<Stock>();
                }
                pFich.Close();
                // Both bindings are reassigned because the fields now point to new objects that
                // the existing bindings do not know about.
                DataContext = FicheiroStocks;
                dgLinhas.ItemsSource = LinhasStock;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "LerFicheiro()", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies the grid lines into FicheiroStocks.Stock before serializing, so grid edits reach
        /// the file; StreamWriter overwrites any existing file at pCaminho, and errors are reported
        /// rather than rethrown.
        /// </summary>
        void GravarFicheiro(string pCaminho)
        {
            try
            {
                FicheiroStocks.Stock = LinhasStock.ToArray();
                using (TextWriter fich = new StreamWriter(pCaminho))
                {
                    XmlSerializer s = new XmlSerializer(typeof(StockFile));
                    s.Serialize(fich, FicheiroStocks);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "GravarFicheiro()", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// LerFicheiro runs from the FileOk handler, so a file is read only when the user confirms
        /// one; cancelling the dialog loads nothing.
        /// </summary>
        private void RibbonButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog opf = new OpenFileDialog();
            opf.FileOk += new System.ComponentModel.CancelEventHandler(Opf_FileOk);
            opf.Title = "Seleccionar Ficheiro de Stock";
            opf.Filter = "Ficheiro XML (*.xml)|*.xml";
            opf.ShowDialog();
        }

        private void Opf_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            LerFicheiro(((OpenFileDialog)sender).FileName);
        }

        private void RibbonButton_Click_1(object sender, RoutedEventArgs e)
        {  
               
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileOk += new System.ComponentModel.CancelEventHandler(Sfd_FileOk);
            // Suggests a file name built from the header: tax number N and fiscal year Y give
            // N_stock_Y.xml.
            sfd.FileName = FicheiroStocks.StockHeader.TaxRegistrationNumber + "_stock_" + FicheiroStocks.StockHeader.FiscalYear + ".xml";
                                                                                                              
            sfd.Title = "Gravar Ficheiro de Stock";
            sfd.ShowDialog();
            
        }

        private void Sfd_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GravarFicheiro(((SaveFileDialog)sender).FileName);
        }

        private void RibbonApplicationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets the user pick a SAF-T billing file whose product list is imported by
        /// OpenSaft_FileOk.
        /// </summary>
        private void RibbonApplicationMenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            OpenFileDialog opf = new OpenFileDialog();
            opf.FileOk += new System.ComponentModel.CancelEventHandler(OpenSaft_FileOk);
            opf.Title = "Seleccionar Ficheiro de Stock";
            opf.Filter = "Ficheiro SAFT 1.03_1 (*.xml)|*.xml";
            opf.ShowDialog(); 
        }

        /// <summary>
        /// Adds one stock line per entry in MasterFiles.Product to the existing lines instead of
        /// replacing them, so importing the same file twice lists each product twice. Each new line
        /// starts with quantity 0, category M and unit "Unidade", for the user to correct in the
        /// grid.
        /// </summary>
        private void OpenSaft_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //CRIAR OBJETO De AuditFile  do ficheiro SAFT
            AuditFile pSAFTOriginal = new AuditFile();
            try
            {
            //CRIAR objeto FileStream para  abrir o ficheiro
            //indicando a variável  a mapear, o modo,acess e share

            XmlSerializer s = new XmlSerializer(typeof(AuditFile));
            FileStream pFich = new FileStream(((OpenFileDialog)sender).FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            pSAFTOriginal = (AuditFile)s.Deserialize(pFich); //mapear todo o conteudo do ficheiro
            //CRIAR PRODUTOS 
            foreach (var pLinha in pSAFTOriginal.MasterFiles.Product)
            {

                LinhasStock.Add(new Stock
                {
                    ClosingStockQuantity = 0,
                    ProductCategory=ProductCategory.M,
                    ProductCode =pLinha.ProductCode,
                    ProductDescription = pLinha.ProductDescription,
                    ProductNumberCode = pLinha.ProductNumberCode,
                    UnitOfMeasure = "Unidade"
                });
            }
                        
            pFich.Close();
            // ItemsSource is cleared first because LinhasStock is the same List instance;
            // assigning the same reference again would not make the grid reread the newly added
            // items.
            dgLinhas.ItemsSource = null;
            dgLinhas.ItemsSource = LinhasStock;
                }
            catch (Exception Err)
            {
                // Reached for any failure, including a file whose root does not deserialize as an
                // AuditFile or one with no Product list; lines added before the failure stay in
                // LinhasStock.
                MessageBox.Show("Ficheiro SAFT inválido ou não é versão 1.03_01!!"+Environment.NewLine+Err.Message, "GravarFicheiro()", MessageBoxButton.OK, MessageBoxImage.Error);

                
            }
        }

        /// <summary>
        /// Starts a new document; unlike the constructor, this header uses the current year and
        /// leaves the tax number and file version unset.
        /// </summary>
        private void RibbonButton_Click_2(object sender, RoutedEventArgs e)
        {
            FicheiroStocks = new StockFile();
            FicheiroStocks.StockHeader = new StockHeader();
            FicheiroStocks.StockHeader.FiscalYear = DateTime.Now.Year.ToString();
            FicheiroStocks.StockHeader.EndDate = new DateTime(DateTime.Now.Year, 12, 31);
            DataContext = FicheiroStocks;
            LinhasStock = new List<Stock>();
            dgLinhas.ItemsSource = null;
            dgLinhas.ItemsSource = LinhasStock;
        }

        private void RibbonMain_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the height of the ribbon's first grid row to 0 to hide that row; if the first
            // visual child is not a Grid, nothing changes.
            Grid RibbonGrid = VisualTreeHelper.GetChild(sender as Ribbon, 0) as Grid;
            if (RibbonGrid != null)
            {
                RibbonGrid.RowDefinitions[0].Height = new GridLength(0);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://invoicing-blog.example/?utm_source=app&utm_medium=link&utm_campaign=blog");
        }

        /// <summary>
        /// Chooses the help text by the current column's header text, so a header that matches none
        /// of the case labels falls through to the default and clears the help.
        /// </summary>
        private void DgLinhas_CurrentCellChanged(object sender, EventArgs e)
        {
            // CurrentColumn is null when no cell is current, and a column may have no header;
            // either case clears the help.
            if (dgLinhas.CurrentColumn == null || dgLinhas.CurrentColumn.Header == null)
            {
                txtAjuda.Text = "";
                return;
            }
            switch (dgLinhas.CurrentColumn.Header.ToString())
            {
                case "Categoria Produto":
                    txtAjuda.Text = "Identificador do tipo de produto. Deve ser preenchido com uma das seguintes letras: M – mercadorias, P – matérias-primas, subsidiárias e de consumo, A – produtos acabados e intermédios, S – subprodutos, desperdícios e refugos ou T – produtos e trabalhos em curso ";
                    break;
                case "Código Produto":
                    txtAjuda.Text = "Código único do produto na lista de produtos. Este código deverá corresponder ao mesmo código utilizado no ficheiro SAF-T (PT) da faturação, quando aplicável. No caso de tipos de produtos não transacionáveis e que sejam inexistentes ao nível da tabela de Produtos do SAF-T (PT), deverá garantir-se uma codificação única para cada produto. ";
                    break;
                case "Descrição Produto":
                    txtAjuda.Text = "Descrição do produto";
                    break;
                case "Código EAN":
                    txtAjuda.Text = "Código EAN. Deve ser utilizado o código EAN (código de barras) do produto. Quando este não existir, preencher com o valor do campo “Identificador do Produto”";
                    break;
                case "Quantidade":
                    txtAjuda.Text = "Quantidade de existência final relativa ao período a que reporta. ";
                    break;
                case "Unidade Medida":
                    txtAjuda.Text = "Unidade de medida usada (exemplo: Kg, Cm, M3, Unidades)";
                    break;
                default:
                    txtAjuda.Text = "";
                    break;
            }
        }

        /// <summary>
        /// Each header field's focus handler puts its own help text in txtAjuda, and the text stays
        /// there after focus leaves.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            txtAjuda.Text = "Número de Contribuinte (NIF) do sujeito da empresa.";
        }

        private void TextBox_GotFocus_1(object sender, RoutedEventArgs e)
        {
            txtAjuda.Text = "Ano: a que se refere o Inventário, utilizando as regras do Código do IRC, no caso de períodos contabilísticos não coincidentes com o ano civil;";
        }

        private void DatePicker_GotFocus(object sender, RoutedEventArgs e)
        {
            txtAjuda.Text = "Data do Inventário,data de referência do inventário. Correspondente ao fim do período de tributação.";
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Process.Start("https://inventory-guide.example/2014/12/29/at-manual-inventario-em-excel/");
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Process.Start("https://faturas.portaldasfinancas.gov.pt/inventarios/enviar-stock.action");
        }
    }
}
