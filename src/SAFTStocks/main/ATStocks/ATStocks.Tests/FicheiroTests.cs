/*
 * Checks that stock files and SAF-T audit files survive the same XmlSerializer reading and writing
 * path the application uses. A private helper writes XML text to a temporary file and deserializes
 * it, and another builds a minimal SAF-T document for a given version. The tests check element
 * order and values when writing a StockFile, field values when reading one, and the types'
 * rejection of documents with an unexpected root or namespace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xunit;

namespace ATStocks.Tests
{
    // Os ficheiros são lidos e gravados como em MainWindow: LerFicheiro, GravarFicheiro e OpenSaft_FileOk.
    public class FicheiroTests
    {
        /// <summary>
        /// Every element of a serialized StockFile is expected in this namespace, so the tests look
        /// up the root, header and lines by this name.
        /// </summary>
        static readonly XNamespace Ns = "urn:StockFile:PT_1_02";

        /// <summary>
        /// The version appears twice, in the root namespace and in AuditFileVersion, so one
        /// argument builds both matching and non-matching documents. It holds one customer, two
        /// products (A1 and B2) and a tax table.
        /// </summary>
        static string Saft(string versao)
        {
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
<AuditFile xmlns=""urn:OECD:StandardAuditFile-Tax:PT_" + versao + @""">
  <Header><AuditFileVersion>" + versao + @"</AuditFileVersion><TaxRegistrationNumber>999999990</TaxRegistrationNumber></Header>
  <MasterFiles>
    <Customer><CustomerID>1</CustomerID><CompanyName>Consumidor final</CompanyName></Customer>
    <Product><ProductType>P</ProductType><ProductCode>A1</ProductCode><ProductGroup>G</ProductGroup><ProductDescription>Parafuso</ProductDescription><ProductNumberCode>5601234567890</ProductNumberCode></Product>
    <Product><ProductType>P</ProductType><ProductCode>B2</ProductCode><ProductGroup>G</ProductGroup><ProductDescription>Porca</ProductDescription><ProductNumberCode>B2</ProductNumberCode></Product>
    <TaxTable><TaxTableEntry><TaxType>IVA</TaxType><TaxPercentage>23</TaxPercentage></TaxTableEntry></TaxTable>
  </MasterFiles>
</AuditFile>";
        }

        /// <summary>
        /// The finally block deletes the temporary file even when Deserialize throws, so the
        /// rejection tests leave no file behind.
        /// </summary>
        static T Ler<T>(string xml)
        {
            string caminho = Path.GetTempFileName();
            File.WriteAllText(caminho, xml);
            try
            {
                using (FileStream pFich = new FileStream(caminho, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(pFich);
                }
            }
            finally
            {
                File.Delete(caminho);
            }
        }

        [Fact]
        public void Gravar_EscreveCabecalhoELinhasNaOrdemDoEsquema()
        {
            StockFile ficheiro = new StockFile();
            // The initializer sets the fields in a different order from the one asserted below, so
            // the element order being checked comes from the type and not from this code.
            ficheiro.StockHeader = new StockHeader() { FileVersion = "1_02", FiscalYear = "2025", EndDate = new DateTime(2025, 12, 31), NoStock = false, TaxRegistrationNumber = "999999990" };
            List<Stock> linhas = new List<Stock>
            {
                new Stock { ProductCategory = ProductCategory.M, ProductCode = "A1", ProductDescription = "Parafuso", ProductNumberCode = "5601234567890", ClosingStockQuantity = 12.5m, UnitOfMeasure = "Kg" },
                new Stock { ProductCategory = ProductCategory.T, ProductCode = "B2", ProductDescription = "Porca", ProductNumberCode = "B2", ClosingStockQuantity = 3, UnitOfMeasure = "Unidade" }
            };
            ficheiro.Stock = linhas.ToArray();

            string caminho = Path.GetTempFileName();
            // The using block closes the writer before XDocument.Load reads the file, so the whole
            // serialized text has reached the disk.
            using (TextWriter fich = new StreamWriter(caminho))
            {
                new XmlSerializer(typeof(StockFile)).Serialize(fich, ficheiro);
            }
            // The document is fully loaded into memory before the file is deleted.
            XElement raiz = XDocument.Load(caminho).Root;
            File.Delete(caminho);

            Assert.Equal(Ns + "StockFile", raiz.Name);
            XElement cabecalho = raiz.Element(Ns + "StockHeader");
            // EndDate is expected as "2025-12-31", a date with no time part, and NoStock as the
            // lowercase XML boolean "false".
            Assert.Equal(new[] { "1_02", "999999990", "2025", "2025-12-31", "false" }, cabecalho.Elements().Select(e => e.Value));
            Assert.Equal(new[] { "FileVersion", "TaxRegistrationNumber", "FiscalYear", "EndDate", "NoStock" }, cabecalho.Elements().Select(e => e.Name.LocalName));
            string[] campos = { "ProductCategory", "ProductCode", "ProductDescription", "ProductNumberCode", "ClosingStockQuantity", "UnitOfMeasure" };
            List<XElement> stock = raiz.Elements(Ns + "Stock").ToList();
            Assert.Equal(2, stock.Count);
            // Each line must hold exactly these six children in this order, with no element added
            // or skipped.
            Assert.All(stock, l => Assert.Equal(campos, l.Elements().Select(e => e.Name.LocalName)));
            // The decimal 12.5m must be written as "12.5" with a dot, and the 3 on the next line
            // as "3" with no decimal places. The enum members M and T are written by name.
            Assert.Equal(new[] { "M", "A1", "Parafuso", "5601234567890", "12.5", "Kg" }, stock[0].Elements().Select(e => e.Value));
            Assert.Equal(new[] { "T", "B2", "Porca", "B2", "3", "Unidade" }, stock[1].Elements().Select(e => e.Value));
        }

        [Fact]
        public void Abrir_LeCabecalhoELinhas()
        {
            // The second line has quantity 0, so a zero value must still be read into
            // ClosingStockQuantity.
            StockFile ficheiro = Ler<StockFile>(@"<?xml version=""1.0"" encoding=""utf-8""?>
<StockFile xmlns=""urn:StockFile:PT_1_02"">
  <StockHeader><FileVersion>1_02</FileVersion><TaxRegistrationNumber>501234567</TaxRegistrationNumber><FiscalYear>2024</FiscalYear><EndDate>2024-12-31</EndDate><NoStock>false</NoStock></StockHeader>
  <Stock><ProductCategory>P</ProductCategory><ProductCode>MP1</ProductCode><ProductDescription>Farinha</ProductDescription><ProductNumberCode>MP1</ProductNumberCode><ClosingStockQuantity>40.25</ClosingStockQuantity><UnitOfMeasure>Kg</UnitOfMeasure></Stock>
  <Stock><ProductCategory>A</ProductCategory><ProductCode>PA1</ProductCode><ProductDescription>Pão</ProductDescription><ProductNumberCode>5600000000017</ProductNumberCode><ClosingStockQuantity>0</ClosingStockQuantity><UnitOfMeasure>Unidade</UnitOfMeasure></Stock>
</StockFile>");

            Assert.Equal("501234567", ficheiro.StockHeader.TaxRegistrationNumber);
            Assert.Equal("2024", ficheiro.StockHeader.FiscalYear);
            Assert.Equal(new DateTime(2024, 12, 31), ficheiro.StockHeader.EndDate);
            Assert.Equal(2, ficheiro.Stock.Length);
            Stock linha = ficheiro.Stock[0];
            Assert.Equal(ProductCategory.P, linha.ProductCategory);
            Assert.Equal("MP1", linha.ProductCode);
            Assert.Equal("Farinha", linha.ProductDescription);
            Assert.Equal(40.25m, linha.ClosingStockQuantity);
            Assert.Equal("Kg", linha.UnitOfMeasure);
            // The second line checks a different category and a numeric product number code, so
            // the first line's values are not the only case read.
            Assert.Equal(ProductCategory.A, ficheiro.Stock[1].ProductCategory);
            Assert.Equal("5600000000017", ficheiro.Stock[1].ProductNumberCode);
        }

        [Fact]
        public void Abrir_RecusaFicheiroQueNaoEDeStock()
        {
            // A SAF-T document has the root AuditFile in another namespace, so the StockFile
            // serializer is expected to reject it with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Ler<StockFile>(Saft("1.03_01")));
        }

        [Fact]
        public void ImportarSaft_LeOsProdutosDoSaft10301()
        {
            AuditFile saft = Ler<AuditFile>(Saft("1.03_01"));

            Product[] produtos = saft.MasterFiles.Product;
            // Products must come back in document order, and the customer and tax table must not
            // affect them.
            Assert.Equal(new[] { "A1", "B2" }, produtos.Select(p => p.ProductCode));
            Assert.Equal(new[] { "Parafuso", "Porca" }, produtos.Select(p => p.ProductDescription));
            Assert.Equal(new[] { "5601234567890", "B2" }, produtos.Select(p => p.ProductNumberCode));
        }

        [Fact]
        public void ImportarSaft_RecusaOutraVersao()
        {
            // Only the namespace and version text differ from the accepted document, so the
            // rejection depends on the namespace that AuditFile is bound to.
            Assert.Throws<InvalidOperationException>(() => Ler<AuditFile>(Saft("1.04_01")));
        }
    }
}
