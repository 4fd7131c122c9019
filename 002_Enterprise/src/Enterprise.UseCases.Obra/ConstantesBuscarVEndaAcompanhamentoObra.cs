namespace Enterprise.UseCases.Obra
{
    public class ConstantesBuscarVEndaAcompanhamentoObra
    {
        public static class Situacao
        {
            /// <summary>
            /// These are static fields, not const, so they can't be used as switch case labels.
            /// </summary>
            public static int TODOS = 0;
            public static int SOMENTE_VENDA_SEM_OBRA_VINCULADA = 1;
            public static int SOMENTE_VENDA_COM_OBRA_VINCULADA = 2;
        }

        public static class Modelo
        {
            public static int ANALITICO = 0;
            public static int SINTETICO = 1;
        }                
    }
}
