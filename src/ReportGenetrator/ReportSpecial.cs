/*
 * Builds the header tree, the column list and the body table for a special report, so that
 * ReportRenderer can draw it. The kind of special report is the report id read as
 * SpecialReportType. RequestHeader writes tree rows with id, name, parent m1, style, id_col and
 * priority. RequestColumns reads HeaderData and turns every row that is no other row's parent into
 * a ReportColumn whose FieldNameDB is ColumnIndexNamePattern plus its position. RequestData fills
 * a body table for each kind and renames its columns by the same pattern, so body column i pairs
 * with column i when the renderer looks up FieldNameDB.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Npgsql;
using Logging;
using DeviceWork;

namespace ReportGenetrator
{
	/// <summary>
	/// Класс отвечающий за создание спеицального отчета.
	/// </summary>
	public sealed class ReportSpecial : CustomReport
	{
		/// <summary>
		/// Дополнительные параметры для выборки данных.
		/// </summary>
		public readonly int[] ResourceParams;

		/// <summary>
		/// Конструктор одноименного класса.
		/// </summary>
		/// <param name="db">Связь с БД.</param>
		/// <param name="reportType">Тип создаваемого специального отчета.</param>
		/// <param name="placeId">Идентификатор объекта учета из БД.</param>
		/// <param name="archiveType">Тип архива для отчета.</param>
		/// <param name="startDate">Время начала выборки данных из БД.</param>
		/// <param name="endDate">Время окончания выборки данных из БД.</param>
		/// <param name="resourceParams">Дополнительные параметры специального отчета.</param>
		/// <exception cref="ArgumentException">В случае не выполнения требований предъявляемых к параметрам дополнительных параметров.</exception>
		public ReportSpecial(ReportPostGR1 db, SpecialReportType reportType, int placeId,
			int archiveType, DateTime startDate, DateTime endDate, int[] resourceParams = null) :
			base(db, (int)reportType, placeId, archiveType, startDate, endDate)
		{
			// Дополнительная проверка параметров.
			if (SpecReportType == SpecialReportType.DifferencesDeviceDateTime)
			{
				// DifferencesDeviceDateTime reads ResourceParams[0] as its resource id in
				// RequestData, so a null or empty array is refused here. The check uses
				// SpecReportType, so it runs after the base constructor. The other kinds accept
				// null, which their code treats as "keep every resource".
				if (resourceParams == null || resourceParams.Length == 0)
				{
					throw new ArgumentException("Не задан уникальный идентификатор устройства (ресурса) для спец отчета!");
				}
			}

			ResourceParams = resourceParams;
		}

		/// <summary>
		/// Тип запрашиваемого отчета.
		/// </summary>
		public SpecialReportType SpecReportType { get { return (SpecialReportType)Id; } }

		/// <summary>
		/// Таблица, содержащая значения, для аналитической обработки.
		/// </summary>
		public override DataTable AnalyticData
		{
			get
			{
				// Only the archive view has analytic ranges; every other kind returns null.
				if(SpecReportType != SpecialReportType.ViewData)
				{
					return null;
				}

				// Uses the same filter that RequestData uses to create double body columns (id not
				// negative, type_data 0), so the fetched ranges match the numeric columns of the
				// body.
				List<int> parametrs = new List<int>();
				foreach(ReportColumn rc in Columns)
				{
					if(rc.id >= 0 && rc.type_data == 0)
					{
						parametrs.Add(rc.id);
					}
				}

				return Db.GetRangesToParam(parametrs.ToArray());
			}
		}

		/// <summary>
		/// Метод сравнения параметров нового и текущего отчетов.
		/// </summary>
		/// <param name="report">Отчет для сравнения.</param>
		/// <returns>Значение равно true - в случае если общий параметрпроцессов обработки идентичен.</returns>
		public override bool CompareParams(CustomReport report)
		{
			// The base comparison runs first; resource ids are compared only when it already
			// matches.
			if(!base.CompareParams(report))
			{
				return false;
			}

			ReportSpecial specReport = report as ReportSpecial;
			// && binds tighter than ||, so the length test runs only when this ResourceParams is
			// non-null. By then the null-ness test has made sure the other array is non-null too.
			// A report that is not a ReportSpecial fails here.
			if(specReport == null || (specReport.ResourceParams == null) != (ResourceParams == null) 
				|| ResourceParams != null && specReport.ResourceParams.Length != ResourceParams.Length)
			{
				return false;
			}

			if(ResourceParams == null)
			{
				return true;
			}

			// The comparison is by position: {3, 5} against {5, 3} differs at index 0 and returns
			// false, even though the same ids are present.
			for(int i = 0; i < ResourceParams.Length; i++)
			{
				if(ResourceParams[i] != specReport.ResourceParams[i])
				{
					return false;
				}
			}

			return true;
		}

		#region Переопределение функций формирования отчета.
		/// <summary>
		/// Метод формирования заголовка отчета.
		/// </summary>
		/// <returns>Таблица формата sostav_otchet.</returns>
		protected override DataTable RequestHeader()
		{
			#region Формирование дерева заголовка.
			// Формируем внутренние функции для создания заголовка отчета.
			DataTable header = new DataTable();
			// The columns follow the tree layout that ReportRenderer reads: the row id, the parent
			// m1, id_col bound to a report column, and priority, which orders siblings.
			header.Columns.Add(ConstantsNameField.CustomReportTreeAttr.id, typeof(int));
			header.Columns.Add(ConstantsNameField.CustomReportTreeAttr.name, typeof(string));
			header.Columns.Add(ConstantsNameField.CustomReportTreeAttr.m1, typeof(int));
			header.Columns.Add(ConstantsNameField.CustomReportTreeAttr.style, typeof(string));
			header.Columns.Add(ConstantsNameField.CustomReportTreeAttr.id_col, typeof(int));
			header.Columns.Add(ConstantsNameField.CustomReportTreeAttr.priority, typeof(int));
			// Adds each label under parent 0 with id_col and priority both equal to its index, so
			// the labels sort in array order.
			Action<string[]> addDataToList = (data) =>
			{
				for (int i = 0; i < data.Length; i++)
				{
					InsertRowToHeader(header, -1, data[i], 0, null, i, i);
				}
			};

			switch(SpecReportType)
			{
				// Для спец отчета "просмотр архива" заголовик должен содержать название ресурса и объект учета
				// остального пока не предусмотрено.
				case SpecialReportType.ViewData:
					var plc = Db.GetPlcResPar(Place).ResPlc;

					// Groups the resource rows by resource name. When ResourceParams is set, only
					// rows whose prp_id is listed are kept; when it is null, all rows are kept.
					// maxId tracks the largest kept prp_id.
					var resRoots = new Dictionary<string, List<Fensavo.DSResPlc.ResPlcRow>>();
					int maxId = -1;
					foreach (Fensavo.DSResPlc.ResPlcRow row in plc)
					{
						if (ResourceParams != null)
						{
							bool isOn = false;
							foreach (int id in ResourceParams)
							{
								if (id == row.prp_id)
								{
									isOn = true;
									break;
								}
							}

							if (!isOn)
								continue;
						}

						if (maxId < row.prp_id)
						{
							maxId = row.prp_id;
						}

						if (!resRoots.TryGetValue(row.NameResourse, out List<Fensavo.DSResPlc.ResPlcRow> resGroup))
						{
							resGroup = new List<Fensavo.DSResPlc.ResPlcRow>();
							resRoots.Add(row.NameResourse, resGroup);
						}

						resGroup.Add(row);
					}

					// ids[0] is the running id and priority counter; ids[1] is the parent id for
					// parameter rows. The time row takes priority 0 and id_col maxId+1, one above
					// every kept prp_id, so it never equals a parameter's id_col. With no kept
					// rows it is 0.
					var ids = new int[] { 0, 1 };
					InsertRowToHeader(header, -1, ConstantsNameField.TimeColumn, 0,
						null, maxId + 1, ids[0]);
					// The place row gets id 1 under root 0 and is the top group of the tree.
					InsertRowToHeader(header, ++ids[0], this.PlaceName, 0, null, -1, 1);

					// Each resource group gets the next id (2, 3, …) as both id and priority,
					// under the place row, because ids[1] is still 1.
					foreach (var root in resRoots)
					{
						InsertRowToHeader(header, ++ids[0], root.Key, ids[1], null, -1, ids[0]);
					}

					// This loop walks the unchanged dictionary in the same order, so ids[1] steps
					// 2, 3, … and matches the id each group row got above. Example: resources A
					// (p1, p2) and B (p3) give place 1, A 2, B 3, then p1 priority 4 under 2, p2
					// priority 5 under 2, and p3 priority 6 under 3. Parameter rows bind id_col to
					// prp_id.
					foreach (var root in resRoots)
					{
						++ids[1];
						foreach (var prpResources in root.Value)
						{
							InsertRowToHeader(header, -1, prpResources.NameParametr,
								ids[1], null, prpResources.prp_id, ++ids[0]);
						}
					}

					break;
				// "Сравнить с терминалом"
				case SpecialReportType.DifferencesDeviceDateTime:
					// Four top-level labels; RequestData fills four string columns in the same
					// order.
					addDataToList(new string[] { "Отсутствуют", "Терминал", "Расхождения", "Время" });
					break;
				// "Сравнение сервер с терминалом"
				case SpecialReportType.GeneralDifferencesDevicesDateTime:
					// Six labels for the summary comparison, matching the six body columns.
					addDataToList(new string[] { "Объект учета", "Точка измерения",
						"Отсутствуют", "Терминал", "Расхождения", "Время" });
					break;
				// "Просмотреть данные"
				case SpecialReportType.CurrentsViewData:
					// Создаем два заголовка: название устройства, ресурса и значение.
					InsertRowToHeader(header, 1,
						this.PlaceName, 0, null, -1, 0);
					// These two rows sit under the place row (id 1) and bind id_col 1 and 2. The
					// place id is in the parent set, so only these two become columns, which
					// matches the two body columns.
					InsertRowToHeader(header, -1, "Ресурс1", 1,
						null, 1, 1);
					InsertRowToHeader(header, -1, "Tекущие", 1,
						null, 2, 2);
					break;
			}
			#endregion

			return header;
		}

		/// <summary>
		/// Метод формирования данных отчета.
		/// </summary>
		/// <returns>Таблица, содержащая данные для вывода во вкладез отчета.</returns>
		protected override DataTable RequestData()
		{
			DataTable body = new DataTable();
			switch (SpecReportType)
			{
				// Для просмотра отчета необходимо сформировать и дату время и данные.
				case SpecialReportType.ViewData:
					// The time column comes first. After it comes one double column for each
					// column with a non-negative id and type_data 0, named ColumnPattern plus the
					// id so that archive rows can find it by pr_id.
					body.Columns.Add(ConstantsNameField.TimeColumn, typeof(DateTime));
					List<int> id_ls = new List<int>();
					foreach (ReportColumn col in Columns)
					{
						// Для числовых и дискретных параметров создаем колонки в таблице.
						if (col.id >= 0 &&  col.type_data == 0)
						{
							body.Columns.Add(ColumnPattern + col.id.ToString(), typeof(double));
							id_ls.Add(col.id);
						}
					}

					// Each archive row holds one value of one parameter at one time; rows with the
					// same DateValue are merged into a single body row.
					var arhivData = Db.GetArhivMany(id_ls.ToArray(), Archive, StartDate, EndDate);

					// Формируем календарную сетку реального времени.
					foreach (DataRow row in arhivData.Tabb )
					{
						object time = row["DateValue"],
							data = row["DataValue"];

						// Finds an existing body row for this time with a filter built from the
						// time's string form. Each archive row scans the whole table, so the cost
						// grows with archive rows times distinct times.
						var selection = body.Select($"{ConstantsNameField.TimeColumn} = '{time}'");
						DataRow bodyrow;
						if (selection.Length == 0)
						{
							bodyrow = body.NewRow();
							bodyrow[0] = time;
							body.Rows.Add(bodyrow);
						}
						else
						{
							bodyrow = selection[0];
						}

						int refcolid = body.Columns.IndexOf(ColumnPattern + row["pr_id"]);
						// A DBNull value is stored as NaN. For these type_data 0 columns,
						// RenderValue turns NaN into "----".
						if (Convert.IsDBNull(data))
						{
							bodyrow[refcolid] = double.NaN;
						}
						else
						{
							bodyrow[refcolid] = data;
						}
					}
					
					break;

				case SpecialReportType.DifferencesDeviceDateTime:
					// Four string columns, in the order of the header labels.
					for(int i = 0; i < 4; i++)
					{
						body.Columns.Add(i.ToString(), typeof(string));
					}
					
					var cmd = new NpgsqlCommand(
						#region SQL запрос получения разницы
						@"SELECT
	t1.dt, t2.dt
FROM
	(SELECT datetime dt, 0 as ident FROM time_current 
		WHERE resource_id=@RESOURCEID AND datetime BETWEEN @STARTDATE AND @ENDDATE) t1
LEFT JOIN
		(select dt FROM time_archive_min({0},0
			WHERE m_id = [1] AND [3] <= dt AND dt <= [2] AND param_id = 12) t2
ON
	t1.ident = t2.ident
UNION ALL
SELECT
	t1.dt, t2.dt
FROM
	(SELECT datetime dt, 1 as ident FROM time_current 
		WHERE resource_id=@RESOURCEID AND datetime BETWEEN @STARTDATE AND @ENDDATE) t1
RIGHT JOIN
		(select dt FROM time_archive_min(0,0,
			WHERE m_id = [1] AND [3] <= dt AND dt <= [2] AND param_id = 12) t2
ON
	t1.ident = t2.ident;", Db.Connection);
					#endregion

					cmd.CommandTimeout = 10240;
					cmd.Parameters.AddWithValue("@STARTDATE", StartDate);
					cmd.Parameters.AddWithValue("@ENDDATE", EndDate);
					// Index 0 is always present here, because the constructor refuses a null or
					// empty ResourceParams for this kind.
					cmd.Parameters.AddWithValue("@RESOURCEID", this.ResourceParams[0]);

					try
					{
						DataTable differences = new DataTable();
						// Both selected columns are named dt; DataAdapter.Fill renames the second
						// one to dt1, which is how the loop below tells them apart.
						new NpgsqlDataAdapter(cmd).Fill(differences);

						#region Наполнение таблицы разницами
						foreach (DataRow row in differences.Rows)
						{
							DateTime terminalTime = row.Field<DateTime>("dt"),
								serverTime = row.Field<DateTime>("dt1");

							// The difference is dt1 minus dt. TimeSpan.ToString already prefixes
							// negatives with '-', so only positive values get '+': 5 seconds gives
							// +00:00:05, minus 5 seconds gives -00:00:05, and zero stays 00:00:00.
							TimeSpan diff = serverTime.Subtract(terminalTime);
							string stringDiff = diff.ToString();
							if (diff.Ticks > 0)
							{
								stringDiff = '+' + stringDiff;
							}

							// Cell order: dt1 as a full date-time, dt as a full date-time, the
							// signed difference, then dt1 as a long time, all in the current
							// culture's formats.
							body.Rows.Add(new object[] { serverTime.ToString(), terminalTime.ToString(),
								stringDiff, serverTime.ToLongTimeString() });
						}
						#endregion
					}
					catch(Exception ex)
					{
						// A failed query, or a row whose dt or dt1 is DBNull (Field<DateTime>
						// throws on it), is logged. The body keeps the rows added so far and is
						// still returned.
						Logger.Error(ex, "Не удалось получить данные по расхождениям времени");
					}

					break;

				case SpecialReportType.GeneralDifferencesDevicesDateTime:
					// Six string columns: the place name and the parameter name, followed by the
					// same four time cells as the single-resource comparison.
					for (int i = 0; i < 6; i++)
					{
						body.Columns.Add(i.ToString(), typeof(string));
					}
					#region Запрос сводного сравнения
					var cmdForAllDeviceCurrentDiffenreces = new NpgsqlCommand(
						@"SELECT
	""groupAndPlace"".name AS p_name, ""groupAndPlace"".prm_name, t1.dt, t2.dt
FROM
	(SELECT 
		 tc.resource_id, datetime dt, 
		 groupAndDev.prm_name, groupAndDev.param_id, 0 as ident
		FROM 
		(
		select ""group"".id as m_id, pl.obj_id as dev_id, ""group"".name as prm_name, rr.prp_id as param_id
		from (select group1.id_group as id, group1.name from ""group"" where group1.m1 = @PLACEID) ""group""
		LEFT JOIN pl_dev_rs pl on ""group"".id = pl.id_group
		LEFT JOIN res_plc rr on ""group"".id = rr.id_group) groupAndDev
		LEFT JOIN time_current tc ON groupAndDev.dev_id = tc.obj_Parent_Id and groupAndDev.param_id = tc.prp_id) t1
LEFT JOIN
		(select dt FROM time_archive_min(100,0
			where m_id = [1] AND [3] <= dt AND dt <= [2] AND param_id = 12) t2
ON
	t1.ident = t2.ident and t1.resource_id = t2.dev_id and t1.prm_name = t2.prm_id
	""groupAndPlace""
UNION ALL
SELECT
	""groupAndPlace"".name AS p_name, ""groupAndPlace"".prm_name, t1.dt, t2.dt
FROM
	(SELECT 
		 tc.resource_id, datetime dt, 
		 groupAndDev.prm_name, groupAndDev.param_id, 1 as ident
		FROM 
		(
		select ""group"".id as m_id, pl.obj_id as dev_id, ""group"".name as prm_name, rr.prp_id as param_id
		from (select group1.id_group as id, group1.name from ""group"" where group1.m1 = @PLACEID) ""group""
		LEFT JOIN pl_dev_rs pl on ""group"".id = pl.id_group
		LEFT JOIN res_plc rr on ""group"".id = rr.id_group) groupAndDev
		LEFT JOIN time_current tc ON groupAndDev.dev_id = tc.obj_Parent_Id and groupAndDev.param_id = tc.prp_id) t1
RIGHT JOIN
		(select dt FROM time_archive_min(0, 0,
			where m_id = [1] AND [3] <= dt AND dt <= [2] AND param_id = 12) t2
ON
	t1.ident = t2.ident and t1.resource_id = t2.dev_id and t1.prm_name = t2.prm_id", Db.Connection);
					#endregion

					cmdForAllDeviceCurrentDiffenreces.CommandTimeout = 10240;
					// Only @PLACEID is bound; this case never reads ResourceParams.
					cmdForAllDeviceCurrentDiffenreces.Parameters.AddWithValue("@PLACEID", this.Place);

					try
					{
						DataTable differences = new DataTable();
						new NpgsqlDataAdapter(cmdForAllDeviceCurrentDiffenreces).Fill(differences);

						String PlaceName, UoName;

						#region Наполнение таблицы разницами
						foreach (DataRow row in differences.Rows)
						{
							PlaceName = row.Field<string>("p_name");
							UoName = row.Field<string>("prm_name");

							// dt and dt1 again come from the duplicated dt column, which Fill
							// renamed.
							DateTime terminalTime = row.Field<DateTime>("dt"),
								serverTime = row.Field<DateTime>("dt1");

							TimeSpan diff = serverTime.Subtract(terminalTime);
							string stringDiff = diff.ToString();
							if (diff.Ticks > 0)
							{
								stringDiff = '+' + stringDiff;
							}

							body.Rows.Add(new object[] { PlaceName, UoName, serverTime.ToString(), terminalTime.ToString(),
								stringDiff, serverTime.ToLongTimeString() });
						}
						#endregion
					}
					catch (Exception ex)
					{
						// As in the single-resource case, a failure is logged and the partial
						// table is returned.
						Logger.Error(ex, "Не удалось получить данные по расхождениям времени");
					}

					break;
				// Для отображения "просмотреть данные" заполнить таблицу с данными о текущих значениях из таблицы time_current.
				case SpecialReportType.CurrentsViewData:
					// В получаемую таблицу заносим название ресурса и его значение.
					for(int i = 0; i < 2; i++)
					{
						// Two string columns: the parameter name and its status text.
						body.Columns.Add(i.ToString(), typeof(string));
					}

					// Проверяем отфильтровать ли дочерние ресурсы по их идентификатору.
					var resources = Db.GetPlcResPar(this.Place).ResPlc;
					// When ResourceParams is given, resources whose prp_id is not listed are
					// removed from the typed table. The loop runs from the end, so a removal
					// doesn't shift rows that are still to be visited.
					if(ResourceParams != null)
					{
						int prp_id;
						bool isOn = false;
						for(int i = (resources as System.Data.DataTable).Rows.Count - 1; i >= 0; i--)
						{
							isOn = false;
							prp_id = ((Fensavo.DSResPlc.ResPlcRow)(resources as System.Data.DataTable).Rows[i]).prp_id;
							foreach (int id in ResourceParams)
							{
								if (id == prp_id)
								{
									isOn = true;
									break;
								}
							}

							if(!isOn)
							{
								resources.RemoveResPlcRow((Fensavo.DSResPlc.ResPlcRow)(resources as System.Data.DataTable).Rows[i]);
							}
						}
					}

					// params_ids is built after filtering, so it lists the kept resources in table
					// order. The loop at the end of this case relies on the same order and count.
					int[] params_ids = new int[(resources as System.Data.DataTable).Rows.Count];
					for (int i = 0; i < params_ids.Length; i++)
					{
						params_ids[i] = ((Fensavo.DSResPlc.ResPlcRow)(resources as System.Data.DataTable).Rows[i]).prp_id;
					}

					DataTable parametrTable = Db.GetDeviceParametrInfo(params_ids);
					// A null result aborts the report with an exception; the time-comparison kinds
					// only log their failures.
					if (parametrTable == null)
					{
						throw new InvalidOperationException("Не удалось получить информацию о параметрах структуры объекта учета");
					}

					// Removes repeated prp_id rows and keeps the first of each. k runs from the
					// end down to i+1, so RemoveAt(k) doesn't shift rows still to be checked. Each
					// duplicated id is logged once.
					for (int i = 0; i < parametrTable.Rows.Count; i += 1)
					{
						var cur_id = (int)parametrTable.Rows[i][ConstantsNameField.GetParametrDeviceInfo.prp_id];
						bool skip = false;
						for (int k = parametrTable.Rows.Count - 1; k > i; k -= 1)
						{
							if (cur_id == (int)parametrTable.Rows[k][ConstantsNameField.GetParametrDeviceInfo.prp_id])
							{
								parametrTable.Rows.RemoveAt(k);
								if(!skip)
								{
									skip = true;
									Logger.Error(String.Format("Удаленное дублирование записи {0}", cur_id));
								}
							}
						}
					}

					// The key is set only after deduplication, because a DataTable refuses a
					// primary key over repeated values.
					parametrTable.PrimaryKey = new DataColumn[] {
						parametrTable.Columns[ConstantsNameField.GetParametrDeviceInfo.prp_id] };

					for (int i = 0; i < params_ids.Length; i++)
					{
						var res = (Fensavo.DSResPlc.ResPlcRow)(resources as System.Data.DataTable).Rows[i];
						string val = res.prp_id.ToString();
						var find = parametrTable.Select(ConstantsNameField.GetParametrDeviceInfo.prp_id + "="
							+ res.prp_id);
						// val stays the prp_id text when the parameter's SupportData has the
						// CurrentValue bit. Without that bit it becomes the list placeholder. With
						// no info row, or a null SupportData, it becomes the unknown placeholder.
						if (find.Length != 0 && find[0].IsNull(ConstantsNameField.GetParametrDeviceInfo.SupportData) == false)
						{
							if((Convert.ToInt32(find[0][ConstantsNameField.GetParametrDeviceInfo.SupportData])
								& DeviceWork.DeviceStructure.MaskSupportData.CurrentValue) == 0)
							{
								val = "[перечень запрашиваемых]";
							}
						}
						else
						{
							val = "[неизвестно]";
						}

						body.Rows.Add(new object[] { res.NameParametr, val });
					}

					break;
			}

			// Формируем данные в формат который будут подходить визуализатору.
			for (int i = 0; i < body.Columns.Count; i++)
			{
				// Renames the body columns to ColumnIndexNamePattern plus position, the same names
				// RequestColumns gives as FieldNameDB. This lets ReportRenderer find body column i
				// for the i-th column, as long as the body has a column for every header leaf.
				body.Columns[i].ColumnName = ConstantsNameField.ColumnIndexNamePattern + i;
			}

			return body;
		}

		protected override ReportType? RequestType()
		{
			// Only the current-values view is typed CurrentReport; every other kind is Default.
			if (SpecReportType == SpecialReportType.CurrentsViewData)
			{
				return ReportType.CurrentReport;
			}

			return ReportType.Default;
		}

		/// <summary>
		/// Метод формирования перечня колонок.
		/// </summary>
		/// <returns>Таблица формата sostav_col.</returns>
		protected override ReportColumn[] RequestColumns()
		{
			List<ReportColumn> columns = new List<ReportColumn>();
			var header = HeaderData;
			// Reads HeaderData, so it depends on the tree built by RequestHeader. Parent ids are
			// collected first; a row whose id is no row's m1 is a leaf and becomes a column, in
			// the row order of the header table.
			var avoidance = new HashSet<int>();
			foreach(DataRow row in header.Rows)
			{
				avoidance.Add(row.Field<int>(ConstantsNameField.CustomReportTreeAttr.m1));
			}

			foreach (DataRow head in header.Rows)
			{
				if (!avoidance.Contains(
					head.Field<int>(ConstantsNameField.CustomReportTreeAttr.id)))
				{
					// FieldNameDB uses the column's position, matching the names RequestData gives
					// the body columns. id is the row's id_col, the value ReportRenderer looks up
					// with IndexOfId.
					var column = new ReportColumn()
					{
						name = head.Field<string>(ConstantsNameField.CustomReportTreeAttr.name),
						id = head.Field<int>(ConstantsNameField.CustomReportTreeAttr.id_col),
						FieldNameDB = ConstantsNameField.ColumnIndexNamePattern + columns.Count,
						styleAttributes = head.Field<string>(ConstantsNameField.CustomReportTreeAttr.style)
					};

					switch (SpecReportType)
					{
						// Создание дополнительных значений для колонки.
						case SpecialReportType.CurrentsViewData:
							// For the current-values view, every column after the first gets
							// type_data 21; the first keeps whatever ReportColumn starts with.
							if (columns.Count > 0)
							{
								column.type_data = 21;
							}

							break;
						// Допронения для колонки структуры расхождения с архивом
						case SpecialReportType.ViewData:
							// For the archive view, the first leaf in row order gets type_data 9.
							// Every column gets AdditionProp 1, which makes RenderValue show a
							// negative-infinity double as "-" rather than "--".
							if (columns.Count <= 0)
							{
								column.type_data = 9;
							}

							column.AdditionProp = 1;
							break;
					}

					columns.Add(column);
				}
			}

			return columns.ToArray();
		}

		/// <summary>
		/// Метод формирования перечня расчетных колонок.
		/// </summary>
		/// <returns>Пустой массив.</returns>
		protected override ReportFormula[] RequestFormulas()
		{
			// No special report kind has calculated columns.
			return new ReportFormula[0];
		}

		protected override string RequestExportType()
		{
			return String.Empty;
		}
		#endregion Переопределение функций формирования отчета.
	}
}
