/*
 * Defines a string-keyed dictionary of untyped values for ETL contracts, adding only an empty
 * constructor.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Data.SqlClient;
using Npgsql;

namespace Enterprise.Application.ContextoETL;

public class CatalogoContratosETL : Dictionary<string, object>
{
    public CatalogoContratosETL(){ }

}
