namespace ClinicModel.StockTransactionSection.Sales
{
    public class ReturnedSalesBillItemViewModel { }
    public class ReturnedSalesBillSearchModel { }
    public class ReturnedSalesBillViewModel { }
    public class SalesBillConsumableViewModel { }
    public class SalesBillItemViewModel { }
    public class SalesBillSearchModel { }
    public class SalesBillViewModel
    {
        public string Patient { get; set; }
        public int? PatientCompanyId { get; set; }
        public decimal FinalTotal { get; set; }
    }
}
