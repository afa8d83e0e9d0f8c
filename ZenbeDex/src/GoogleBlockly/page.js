/**
 * The programming-mode page: the functions WebPage (C#) calls, and running the program's JavaScript.
 * Needs blocks.js and the globals Blockly, python and javascript.
 */
'use strict';

var workspace = null;

var LightTheme = Blockly.Themes.Classic;
var DarkTheme = Blockly.Theme.defineTheme('zenbedex_dark', {
  base: Blockly.Themes.Classic,
  componentStyles: {
    workspaceBackgroundColour: '#1e1e1e',
    toolboxBackgroundColour: '#333333',
    toolboxForegroundColour: '#ffffff',
    flyoutBackgroundColour: '#252526',
    flyoutForegroundColour: '#cccccc',
    flyoutOpacity: 1,
    scrollbarColour: '#797979',
    insertionMarkerColour: '#ffffff',
    insertionMarkerOpacity: 0.3
  }
});

function category(name, colour, types) {
  return {
    kind: 'category', name: name, colour: colour,
    contents: types.map(function (type) {
      var block = { kind: 'block', type: type, inputs: {} };
      var spec = DRONE_BLOCKS.filter(function (b) { return b.type === type; })[0];
      var numbers = spec ? (spec.args || []).filter(function (arg) { return arg[2] === 'number'; }) : type === 'delay' ? [['MS', '', 'number', 1000]] : [];
      numbers.forEach(function (arg) {
        block.inputs[arg[0]] = { shadow: { type: 'math_number', fields: { NUM: arg[3] } } };
      });
      return block;
    })
  };
}

function droneTypes(colour) {
  return DRONE_BLOCKS.filter(function (b) { return b.colour === colour; }).map(function (b) { return b.type; });
}

function toolbox() {
  return {
    kind: 'categoryToolbox',
    contents: [
      category('程序', 120, ['program_start', 'program_end', 'delay', 'log', 'show_message', 'text']),
      category('基础飞行', 20, droneTypes(20)),
      category('速度与方向', 45, droneTypes(45)),
      category('运动', 65, droneTypes(65)),
      category('视觉', 160, droneTypes(160)),
      category('读取', 190, droneTypes(190)),
      category('外设', 210, droneTypes(210)),
      category('灯光', 290, droneTypes(290)),
      category('逻辑', 210, ['controls_if', 'logic_compare', 'logic_operation', 'logic_negate', 'logic_boolean']),
      category('循环', 120, ['controls_repeat_ext', 'controls_whileUntil', 'controls_for', 'controls_flow_statements']),
      category('数学', 230, ['math_number', 'math_arithmetic', 'math_random_int', 'math_modulo']),
      { kind: 'category', name: '变量', colour: 330, custom: 'VARIABLE' }
    ]
  };
}

function addFlight(name, codename) {
  if (!flights.some(function (f) { return f[1] === codename; })) flights.push([name, codename]);
}

function removeFlight(name, codename) {
  flights = flights.filter(function (f) { return f[1] !== codename; });
}

function setTheme(theme) {
  workspace.setTheme(theme);
}

function blocksToXml() {
  return Blockly.Xml.domToText(Blockly.Xml.workspaceToDom(workspace));
}

/** Replaces the workspace's blocks by those of the XML. */
function openBlocks(xml) {
  workspace.clear();
  Blockly.Xml.domToWorkspace(Blockly.utils.xml.textToDom(xml), workspace);
}

function clearBlocks() {
  workspace.clear();
}

function updateToolbox() {
  workspace.updateToolbox(toolbox());
}

function workspaceToPythonCode() {
  return python.pythonGenerator.workspaceToCode(workspace);
}

function workspaceToJsCode() {
  return javascript.javascriptGenerator.workspaceToCode(workspace);
}

var stopRequested = false;

function StopSignal() {}

/** Before each block: stops the run when stopBlocks was called, else highlights the block when asked. */
function step(highlight, id) {
  if (stopRequested) throw new StopSignal();
  if (highlight && workspace.highlightBlock) workspace.highlightBlock(id);
}

/** Runs the program's JavaScript against CSharp, one awaited call after another; resolves when it ends or stops. */
function executeJavaScript(highlightFlag) {
  stopRequested = false;
  var generator = javascript.javascriptGenerator;
  generator.STATEMENT_PREFIX = 'step(' + (highlightFlag ? 'true' : 'false') + ', %1);\n';
  generator.addReservedWords('step,CSharp');
  var code;
  try {
    code = generator.workspaceToCode(workspace);
  } finally {
    generator.STATEMENT_PREFIX = null;
  }
  var AsyncFunction = Object.getPrototypeOf(async function () {}).constructor;
  return new AsyncFunction('step', 'CSharp', code)(step, CSharp)
    .catch(function (e) { if (!(e instanceof StopSignal)) throw e; })
    .finally(function () { if (workspace.highlightBlock) workspace.highlightBlock(null); });
}

function stopBlocks() {
  stopRequested = true;
}

if (typeof document !== 'undefined' && document.getElementById('blocklyDiv')) {
  workspace = Blockly.inject('blocklyDiv', {
    toolbox: toolbox(), theme: LightTheme, media: 'node_modules/blockly/media/', sounds: false, trashcan: true, zoom: { controls: true, wheel: true }
  });
}
