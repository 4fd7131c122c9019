/*
 * Contract returning a DateTime obtained through the given EnterpriseDBContext.
 */
using Enterprise.DB;
using System;

namespace Enterprise.UseCases
{
    public interface IObterDataHoraBD
    {
        public DateTime Executar(EnterpriseDBContext dbContext);
    }
}
