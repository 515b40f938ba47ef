using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using DeviceWork;

namespace ReportGenetrator
{
	/// <summary>
	/// Базовый класс визуализатора.
	/// </summary>
	public abstract class ReportRenderer
	{
//////////////////////////////////////////////////////////////////////////
//******************************************************************** Поля
		/// <summary>
		/// Отчет для визуализации.
		/// </summary>
		protected readonly CustomReport report;
		
		/// <summary>
		/// Метод для визуализации одной ячейки заголовка.
		/// </summary>
		/// <param name="e">Данные для визуализации ячейки.</param>
		protected abstract void OnRenderHeaderCell(RenderHeaderCellEventArgs e);

		/// <summary>
		/// Метод для визуализации одной ячейки в секции данных.
		/// </summary>
		/// <param name="e">Данные для визуализации ячейки.</param>
		protected abstract void OnRenderBodyCell(RenderBodyCellEventArgs e);
		/// <summary>
		/// Render holds this lock for the whole pass, including every overridable callback, so one
		/// renderer instance draws only one report at a time.
		/// </summary>
		private object _locker = new object();
////////////////////////////////////////////////////////// Конец раздела полей
//////////////////////////////////////////////////////////////////////////
		
//////////////////////////////////////////////////////////////////////////
//****************************************************** Закрытые структуры
		/// <summary>
		/// Запись о ячейке в заголовке.
		/// </summary>
		protected sealed class HeaderCellRecord : ReturnData
		{
			/// <summary>
			/// Данные, описывающие ячейку.
			/// </summary>
			public DataRow Data;
			/// <summary>
			/// Индекс колонки из отчета (-1 если не колонка).
			/// </summary>
			public int ColumnIndex;
		}

		/// <summary>
		/// Базовый класс для хранения
		/// возвращаемого размера заголовочной ячейки при обработке дерева заголовка.
		/// </summary>
		protected class ReturnData
		{
			/// <summary>
			/// Ширина ячейки.
			/// </summary>
			public int Width;
			/// <summary>
			/// Высота ячейки.
			/// </summary>
			public int Height;
		}
////////////////////////////////////////////////// Конец раздела закр. структур
//////////////////////////////////////////////////////////////////////////
		
//////////////////////////////////////////////////////////////////////////
//*************************************************** Область аргументов
		/// <summary>
		/// Базовые параметры событий рендера.
		/// </summary>
		protected class RenderEventArgs : EventArgs
		{
			/// <summary>
			/// Колличество общее колличество строк.
			/// </summary>
			public readonly int RowCount;
			/// <summary>
			/// Колличество колонок.
			/// </summary>
			public readonly int ColumnCount;
			/// <summary>
			/// Колличество уровней с учетом дополнительных.
			/// </summary>
			public readonly int LevelCount;
			/// <summary>
			/// Конструктор одноименного класса.
			/// </summary>
			/// <param name="columns">Количество обрабатываемых колонок.</param>
			/// <param name="rows">Количество строк которые необходимо визуализировать.</param>
			/// <param name="levels">Общее число уровней в дереве (учитывая фиктивные заголовки в секции заголовков).</param>
			public RenderEventArgs(int columns, int rows, int levels)
			{
				RowCount = rows;
				LevelCount = levels;
				ColumnCount = columns;
			}
		}

		/// <summary>
		/// Аргументы для события визуализации отдельной ячейки заголовка.
		/// </summary>
		protected class RenderHeaderCellEventArgs : RenderHeaderLevelEventArgs
		{
			/// <summary>
			/// Ширина колонки в ячейках.
			/// </summary>
			public readonly int ColumnSpan;
			/// <summary>
			/// Высота ячейки в строках.
			/// </summary>
			public readonly int RowSpan;
			/// <summary>
			/// Атрибуты стилей для ячейки.
			/// </summary>
			public readonly string Style;
			/// <summary>
			/// Отображаемый текст.
			/// </summary>
			public readonly string Text;
			/// <summary>
			/// Колонка, представленная данной ячейкой (если привязанO).
			/// </summary>
			public readonly ReportColumn Column;
			/// <summary>
			/// Сырые данные из табилцы дерева заголовка.
			/// </summary>
			public readonly DataRow CellData;
			/// <summary>
			/// Идентификатор группы в дереве.
			/// </summary>
			public readonly int GroupId;
			/// <summary>
			/// Идентификатор родительской группы. Отрицательное значение - индикатор отсутствия родителя (обычно это скорее всего признак ошибки)
			/// </summary>
			public readonly int ParentId;
			/// <summary>
			/// Индекс ячейки в дереве (нумерация ниже не соблюдается).
			/// </summary>
			public readonly int CellIndex;
			/// <summary>
			/// Индекс колонки в исходном отчете.
			/// </summary>
			public readonly int ReportColumnIndex;

			/// <summary>
			/// Конструктор одноименного класса.
			/// </summary>
			/// <param name="baseArgs">Данные выводя базового счна.</param>
			/// <param name="colSpan">Ширина колонки в ячейках.</param>
			/// <param name="rowSpan">Высота ячейки в строках.</param>
			/// <param name="style">Атрибуты стилей для ячейки</param>
			/// <param name="text">Отображаемый текст</param>
			/// <param name="column">Колонка, представленная данной ячейкой (если привязанO)</param>
			/// <param name="group">Идентификатор группы в дереве</param>
			/// <param name="parent">Идентификатор родительской группы (Отрицательное значение - индикатор отсутствия родителя)</param>
			/// <param name="cell">Индекс ячейки в дереве (нумерация ниже не соблюдается)</param>
			/// <param name="data">Необработанные данные из дерева заголовка</param>
			/// <param name="columnIndex">Индекс колонки в исходном отчете</param>
			public RenderHeaderCellEventArgs(RenderHeaderLevelEventArgs baseArgs,
				int colSpan, int rowSpan, string style, string text, ReportColumn column,
				int group, int parent, int cell, DataRow data, int columnIndex) :
				base(baseArgs, baseArgs.CellCount, baseArgs.LevelIndex)
			{
				ColumnSpan = colSpan;
				RowSpan = rowSpan;
				Style = style;
				Text = text;
				Column = column;
				CellData = data;
				ParentId = parent;
				GroupId = group;
				CellIndex = cell;
				ReportColumnIndex = columnIndex;
			}
		}

		/// <summary>
		/// Аргументы событий выполнения визуализации строки данных.
		/// </summary>
		protected class RenderBodyRowEventArgs : RenderEventArgs
		{
			/// <summary>
			/// Индекс отображаемой строки (по порядку в секции).
			/// </summary>
			public readonly int RowIndex;
			/// <summary>
			/// Исходные данные в строке для обработки.
			/// </summary>
			public readonly DataRow RowData;
			/// <summary>
			/// Конструктор одноименного класса.
			/// </summary>
			/// <param name="baseArgs">Данные высшего уровня (других аргументов событий).</param>
			/// <param name="row">Индекс отображаемой строки (по порядку в секции).</param>
			/// <param name="data">Исходные данные в строке для обработки.</param>
			public RenderBodyRowEventArgs(RenderEventArgs baseArgs, int row, DataRow data) :
				base(baseArgs.ColumnCount, baseArgs.RowCount, baseArgs.LevelCount)
			{
				RowIndex = row;
				RowData = data;
			}
		}

		/// <summary>
		/// Аргументы события обработки ячейки в секции данных.
		/// </summary>
		protected class RenderBodyCellEventArgs : RenderBodyRowEventArgs
		{
			/// <summary>
			/// Индекс отрисованной колонки.
			/// </summary>
			public readonly int ColumnIndex;
			/// <summary>
			/// Индекс выбранной колонки в RowData.
			/// </summary>
			public readonly int RawColumnIndex;
			/// <summary>
			/// Индекс выбранной колонки в отчете.
			/// </summary>
			public readonly int ReportColumnIndex;
			/// <summary>
			/// Исходные данные в колонке.
			/// </summary>
			public readonly object CellData;
			/// <summary>
			/// Колонка к которой привязана ячейка.
			/// </summary>
			public readonly ReportColumn Column;

			/// <summary>
			/// Конструктор одноименного класса.
			/// </summary>
			/// <param name="baseArgs">Данные высшего уровня (других аргументов событий).</param>
			/// <param name="columnIndex">Индекс отрисованной колонки.</param>
			/// <param name="data">Исходные данные в колонке.</param>
			/// <param name="column">Колонка к которой привязана ячейка.</param>
			/// <param name="rawColumn">Индекс выбранной колонки в RowData.</param>
			/// <param name="reportColumn">Индекс выбранной колонки в отчете.</param>
			public RenderBodyCellEventArgs(RenderBodyRowEventArgs baseArgs, int columnIndex,
				object data, ReportColumn column, int rawColumn, int reportColumn) :
				base(baseArgs, baseArgs.RowIndex, baseArgs.RowData)
			{
				Column = column;
				CellData = data;
				ColumnIndex = columnIndex;
				RawColumnIndex = rawColumn;
				ReportColumnIndex = reportColumn;
			}
		}

		/// <summary>
		/// Аргументы события визуализации отдельного уровня заголовка (или отдельной его строки чтобы было понятнее).
		/// </summary>
		protected class RenderHeaderLevelEventArgs : RenderEventArgs
		{
			/// <summary>
			/// Количество визуализируемый ячеек на данном уровне.
			/// </summary>
			public readonly int CellCount;
			/// <summary>
			/// Индекс визуализируемого уровня (или строки если хотите).
			/// </summary>
			public readonly int LevelIndex;
			/// <summary>
			/// Конструктор одноименного класса.
			/// </summary>
			/// <param name="baseArgs">Аргументы высшего уровня.</param>
			/// <param name="cells">Количество ячеек для визуализации.</param>
			/// <param name="level">Индекс визуализируемого уровня.</param>
			public RenderHeaderLevelEventArgs(RenderEventArgs baseArgs, int cells, int level) :
				base(baseArgs.ColumnCount, baseArgs.RowCount, baseArgs.LevelCount)
			{
				CellCount = cells;
				LevelIndex = level;
			}
		}
////////////////////////////////////////////// Конец раздела аргументов
//////////////////////////////////////////////////////////////////////////

//////////////////////////////////////////////////////////////////////////
//********************************** Методы обработки событий визуализации
		/// <summary>
		/// Конструктор одноименного класса.
		/// </summary>
		/// <param name="report">Тот отчет который необходимо будет визуализировать.</param>
		protected ReportRenderer(CustomReport report)
		{
			// Every method reads the report, so a renderer cannot be created without one.
			if (report == null)
			{
				throw new ArgumentNullException(nameof(report));
			}

			this.report = report;
		}

		/// <summary>
		/// Обработка выводимого значения в ячейке.
		/// </summary>
		/// <param name="value">Выводимое значенеи из сырух данных.</param>
		/// <param name="column">Колонка отчета к которой относится значение .</param>
		/// <returns>Обработанное значение, готовое к отображению, возможно путем преобразования к строке с выполнением форматирования.</returns>
		protected object RenderValue(object value, ReportColumn column)
		{
			// For no-data reports, flagged columns return before any formatting: "-" for a
			// database null and "00:00" for any other value.
			if (report.Type == ReportType.NoDataReport || report.Type == ReportType.NoDataGlobalReport)
			{
				if (ReportGenerator.OnColumnNoData(column.type_data))
				{
					if (Convert.IsDBNull(value))
						return "-";
					else
						return "00:00";
				}
			}

			// For these types a NaN becomes "----" and a null becomes "--". The value is then a
			// string, so the double branch below never sees it.
			if (column.type_data == 0 || column.type_data == 14 || column.type_data == 15
				|| column.type_data == 16 || column.type_data == 17)
			{
                if (value is double && double.IsNaN((double)value))
                {
                    value = "----";
                }
                else if (Convert.IsDBNull(value))
				{
					value = "--";
				}
			}

			// The name before "=" in a style entry is compared with the number-format label,
			// ignoring case.
			string style = column.Styles.FirstOrDefault(s => 
							string.Compare(s.Split('=')[0], StyleLableNames.numberformat, StringComparison.OrdinalIgnoreCase) == 0);

			string format = string.Empty;
			// The format is the text after the first "=" and before any second one. If there is no
			// "=", or it is at position 0, the format stays empty and the defaults below apply.
			if (!string.IsNullOrWhiteSpace(style) && style.IndexOf("=") > 0)
			{
				format = style.Split('=')[1];
			}
			
			// Whatever RenderError returns is passed on as is, with no number or date formatting.
			if (column.type_data == 22)    // Значение с ошибкой
			{
				value = DeviceWork.DeviceBase.RenderError(value);
			}
			else if (value is double)
			{
				// Negative infinity and NaN both print as a dash. AdditionProp 1 gives the
				// single-dash form. Positive infinity is formatted like any other number.
				if (double.IsNegativeInfinity((double)value) || double.IsNaN((double)value))
				{
					value = column.AdditionProp == 1 ? "-" : "--";
				}
				else
					value = !string.IsNullOrEmpty(format) ?       // Вывод значения с учетом настроек стиля форматирования.
						((double)value).ToString(format) :
						CommonMethod.ValueToString((double)value); // Округление после запятой для выбранных календарей.
			}
			else if (value is DateTime)
			{
				// An explicit format always wins over the archive-based choice below.
				if (!string.IsNullOrEmpty(format))
				{
					value = ((DateTime)value).ToString(format);
				}
				else if ((report.Archive == 4 ||
					report.Archive == 1 ||
					report.Archive == 5 ||
					report.Archive == 0) &&
					report.Type != ReportType.DailySummedReport)
				{
					value = ((DateTime)value).ToString("dd.MM.yyyy HH:mm");
				}
				else
				{
					value = ((DateTime)value).ToString("dd.MM.yyyy");
				}

			}

			// Values that are neither double nor DateTime, such as strings or nulls of other
			// column types, are returned unchanged.
			return value;
		}
////////////////////////////////// Конец раздела методов обработки событий
//////////////////////////////////////////////////////////////////////////

//////////////////////////////////////////////////////////////////////////
//***************************************************** Управляющие методы
		/// <summary>
		/// Выполняет обработку отчета - занимается генерацией данных в формат визуализатора.
		/// </summary>
		/// <param name="startRow">Индекс первой строки данных для визуализации (по умолчанию 0).</param>
		/// <param name="rowCount">Количество строк для визуализации (по умолчанию -  все строки).</param>
		/// <exception cref="ArgumentOutOfRangeException">В случае отрицательного номера начальной строки или отрицательной длинны.</exception>
		/// <exception cref="InvalidOperationException">При ошибках обработки отчета и не соответствии его структуре.</exception>
		public void Render(int startRow = 0, int rowCount = -1)
		{
			// Monitor locks are re-entrant, so a callback that calls Render on the same instance
			// from the same thread is not blocked.
			lock (_locker)
			{
				try
				{
					if (startRow < 0)
					{
						throw new ArgumentOutOfRangeException("Неверно указанная начальная строка для обработки.");
					}

					int totalRows = report.BodyData.Rows.Count;
					// A negative or too-long count is clamped to the rows left after startRow.
					// Example: 10 rows, startRow 7, rowCount 5 gives 3.
					if (rowCount < 0 || startRow + rowCount > totalRows)
					{
						rowCount = totalRows - startRow;
					}

					// This is reached only when startRow is past the last row. A startRow equal to
					// the row count gives 0 rows, and the header is still drawn.
					if (rowCount < 0)
					{
						throw new ArgumentOutOfRangeException();
					}

					// Создаем дерево заголовка.
					var headerLevels = new List<List<HeaderCellRecord>>();
					// The delegate is declared first and assigned afterwards, so the lambda can
					// call itself.
					Func<int, int, ReturnData> populateTreeRecurse = null;
					populateTreeRecurse = (lvl, group) =>
					{
						List<HeaderCellRecord> current;
						// Level lists are created the first time a depth is reached, so
						// headerLevels[n] holds the cells of depth n from every group.
						if (headerLevels.Count <= lvl)
						{
							headerLevels.Add(current = new List<HeaderCellRecord>());
						}
						else
						{
							current = headerLevels[lvl];
						}

						// Children of a group are the tree rows whose m1 equals the group id,
						// taken in ascending priority. The root group is 0.
						DataRow[] children = report.LabelTree.
							Select(
							ConstantsNameField.m1_grouptree.m1 + "=" + group,
							ConstantsNameField.m1_grouptree.priority + " ASC");
						ReturnData tmp;
						var result = new ReturnData();
						float widthsum = 0;
						int width;
						int height;
						foreach (var child in children)
						{
							// The child's subtree is filled before the child is added, so cells
							// from different parents land in a level in depth-first order.
							// A ColumnIndex below zero marks a grouping cell with no report
							// column; it gets a null Column when drawn. A cell bound to a column
							// is a leaf one column wide and one level high.
							var colId = report.Columns.IndexOfId(child.Field<int>(ConstantsNameField.CustomReportTreeAttr.id_col));
							tmp = colId >= 0 ? new ReturnData() { Width = 1, Height = 1 } : populateTreeRecurse(
								lvl + 1,
								Convert.ToInt32(child[ConstantsNameField.Id]));
							width = tmp.Width;
							height = tmp.Height;
							current.Add(new HeaderCellRecord()
							{
								Data = child,
								Width = width,
								Height = height,
								ColumnIndex = colId
							});
							height += tmp.Height;
							widthsum += tmp.Width;
						}

						// Ширина группы - число колонок под ней.
						result.Width = (int)Math.Ceiling(widthsum);
						result.Height = 0;
						// Высота группы - ее уровень и самый высокий уровень под ней.
						foreach (var chld in current)
						{
							if (chld.Height + 1 > result.Height)
							{
								result.Height = chld.Height + 1;
							}
						}
					
						return result;
					};

					// The root width becomes the column count, and the number of level lists
					// becomes the level count.
					var e = new RenderEventArgs(populateTreeRecurse(0, 0).Width, rowCount, headerLevels.Count);
					
					// The widths the tree adds up to must match the report's column list, or
					// header cells and body cells would not line up.
					if (e.ColumnCount != report.Columns.Length)
					{
						throw new InvalidOperationException($"Визуализация дерева заголовка дала неверный " +
							"результат. Колличество колонок в итоговом дереве {include column count} не совпадает " +
							"с отчетом {Report.Columns.Length}");
					}

					// OnBeginRender is always paired with OnEndRender through the finally below,
					// including the early return for an empty tree.
					OnBeginRender(e);
					try
					{
						// Есть вероятность, что глубина дерева нулевая - значит и отчет не визуализируем
						if (e.LevelCount <= 0)
						{
							return;
						}

						OnBeginRenderHeader(e);
						try
						{
							HeaderCellRecord cell;
							int i;
							for (int level = 0; level < e.LevelCount; level++)
							{
								// Depth-first filling mixes groups inside a level, so each level
								// is sorted by priority. List.Sort is unstable, so equal
								// priorities have no guaranteed order.
								headerLevels[level].Sort((x0, x1) =>
									x0.Data.Field<int>(ConstantsNameField.m1_grouptree.priority) -
									x1.Data.Field<int>(ConstantsNameField.m1_grouptree.priority));
								
								// CellCount is taken after sorting; CellIndex is the position in
								// that sorted order.
								var _levelargs = new RenderHeaderLevelEventArgs(e, headerLevels[level].Count, level);
								OnBeginRenderHeaderLevel(_levelargs);
								try
								{
									for(i = 0; i < _levelargs.CellCount; i++)
									{
										cell = headerLevels[level][i];
										// A cell taller than one spans a single row. Any other
										// cell stretches to the bottom of the header. Example:
										// LevelCount 3 at level 1 gives a span of 2. A null style
										// or name becomes an empty string.
										OnRenderHeaderCell(new RenderHeaderCellEventArgs(
											_levelargs, cell.Width, cell.Height > 1 ? 1 : (e.LevelCount - level),
											cell.Data.Field<string>(ConstantsNameField.CustomReportTreeAttr.style) 
											?? String.Empty,
											cell.Data.Field<string>(ConstantsNameField.CustomReportTreeAttr.name) 
											?? String.Empty,
											cell.ColumnIndex < 0 ? null : report.Columns[cell.ColumnIndex],
											cell.Data.Field<int>(ConstantsNameField.CustomReportTreeAttr.id),
											cell.Data.Field<int>(ConstantsNameField.CustomReportTreeAttr.m1),
											i, cell.Data, cell.ColumnIndex));
									}
								}
								finally
								{
									OnEndRenderHeaderLevel(_levelargs);
								}
							}
						}
						finally
						{
							OnEndRenderHeader(e);
						}

						// With zero rows only the header is drawn, and the body callbacks are
						// never called.
						if (rowCount > 0)
						{
							// This maps each BodyData column index to the header cell bound to it.
							// Dictionary.Add throws on a repeat, so two header cells naming the
							// same field stop the render.
							var rootColumns = new Dictionary<int, HeaderCellRecord>();
							foreach (var widthcol in headerLevels)
							{
								foreach (var el in widthcol)
								{
									if (el.ColumnIndex >= 0)
									{
										string name = report.Columns[el.ColumnIndex].FieldNameDB;
										int rootId = report.BodyData.Columns.IndexOf(name);
										// Each bound column's FieldNameDB must name an existing
										// BodyData column.
										if (rootId < 0)
										{
											throw new InvalidOperationException(string.Format("Не найдена колонка для заголовка ({0}) ", name));
										}
										rootColumns.Add(rootId, el);
									}
								}
							}

							// Every report column must be bound to exactly one body column.
							if (rootColumns.Count != e.ColumnCount)
							{
								throw new InvalidOperationException(
									"Неверное");
							}

							// Body cells are emitted in BodyData column order, not header order.
							var sorted_roots = rootColumns.Keys.ToList();
							sorted_roots.Sort((x0, x1) => x0 - x1);
							OnBeginRenderBody(e, sorted_roots, rootColumns);
							try
							{
								int column_i = 0;
								for (int i = startRow; i < startRow + rowCount; i++)
								{
									// RowIndex counts from 0 within the drawn range, while i is
									// the absolute row in BodyData.
									var bodyRowArgs = new RenderBodyRowEventArgs(e, i - startRow,
										report.BodyData.Rows[i]);
									OnBeginRenderBodyRow(bodyRowArgs);
									try
									{
										HeaderCellRecord headCol;
										foreach (int coldata in sorted_roots)
										{
											headCol = rootColumns[coldata];
											// column_i counts drawn cells within the current row
											// and is reset after each row.
											OnRenderBodyCell(new RenderBodyCellEventArgs(bodyRowArgs, column_i++,
												bodyRowArgs.RowData[coldata], report.Columns[headCol.ColumnIndex],
												coldata, headCol.ColumnIndex));
										}
									}
									finally
									{
										OnEndRenderBodyRow(bodyRowArgs);
									}

									column_i = 0;
								}
							}
							finally
							{
								OnEndRenderBody(e);
							}
						}
					}
					finally
					{
						OnEndRender(e);
					}
				}
				catch (Exception ex)
				{
					// Callers see an InvalidDataException that carries only the original message,
					// without the original exception attached as inner.
					throw new InvalidDataException($"Визуализатор дал исключение: {ex.Message}");
				}
			}
		}
////////////////////////////////////////// Конец раздела управляющих методов
//////////////////////////////////////////////////////////////////////////

//////////////////////////////////////////////////////////////////////////
//************************************************** На переопределение
#region Переопределяемые методы
		/// <summary>
		/// Метод выполняется при начале разбки дерева заголовка и выполнения задачи по рисованию.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		protected virtual void OnBeginRender(RenderEventArgs e) { }

		/// <summary>
		/// Метод выполняется после окончания разбки дерева заголовка и выполнения задачи по рисованию.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		protected virtual void OnEndRender(RenderEventArgs e) { }

		/// <summary>
		/// Метод вызывается перед визуализацией блока с заголовком данных  и выполнением операций вычерчивания дерева заголовка.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		protected virtual void OnBeginRenderHeader(RenderEventArgs e) { }

		/// <summary>
		/// Метод вызывается после завершения обработки дерева заголовка.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		protected virtual void OnEndRenderHeader(RenderEventArgs e) { }

		/// <summary>
		/// Метод вызывается при начале визуализации отдельного уровня заголовка.
		/// </summary>
		/// <param name="e">Аргументы события</param>
		/// <remarks>Необходимо заметить, что уровней больше чем столбцов.</remarks>
		protected virtual void OnBeginRenderHeaderLevel(RenderHeaderLevelEventArgs e) { }

		/// <summary>
		/// Метод вызывается при завершении визуализации отдельного уровня заголовка.
		/// </summary>
		/// <param name="e">Аргументы события</param>
		protected virtual void OnEndRenderHeaderLevel(RenderHeaderLevelEventArgs e) { }

		/// <summary>
		/// Метод вызывается перед визуализацией блока с данными.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		/// <param name="sorted_roots">Список корневых колонок для визуализации.</param>
		/// <param name="columns">Словарь данных по колонкам.</param>
		protected virtual void OnBeginRenderBody(RenderEventArgs e, List<int> sorted_roots, Dictionary<int, HeaderCellRecord> columns) { }

		/// <summary>
		/// Метод вызывается после визуализации блока с данными.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		protected virtual void OnEndRenderBody(RenderEventArgs e) { }

		/// <summary>
		/// Метод вызывается перед выполнением операций по визуализации отдельной строки в блоке данных.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		protected virtual void OnBeginRenderBodyRow(RenderBodyRowEventArgs e) { }

		/// <summary>
		/// Метод вызывается после завершения визуализации отдельной строки в блоке данных.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		protected virtual void OnEndRenderBodyRow(RenderBodyRowEventArgs e) { }
		#endregion Переопределяемые методы
////////////////////////////////////////// Конец раздела переопределяемых функций
//////////////////////////////////////////////////////////////////////////
	}
}
