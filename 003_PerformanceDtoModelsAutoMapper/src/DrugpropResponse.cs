namespace Performance.DtoModels
{
    public class DrugpropResponse
    {
    }
}
